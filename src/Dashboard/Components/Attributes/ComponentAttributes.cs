using System;

namespace QuaviLor.Dashboard.Components.Attributes
{
    /// <summary>
    /// The file name of the bitmap that stands for the component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentIconAttribute : Attribute
    {
        public string Icon { get; private set; }

        public ComponentIconAttribute(string strIcon)
        {
            Icon = strIcon;
        }
    }

    /// <summary>
    /// The height a component takes when it is created.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitialHeightAttribute : Attribute
    {
        public int Height { get; private set; }

        public InitialHeightAttribute(int iHeight)
        {
            Height = iHeight;
        }
    }

    /// <summary>
    /// The title painted above the component's content.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentTitleAttribute : Attribute
    {
        public string Title { get; private set; }

        public ComponentTitleAttribute(string strTitle)
        {
            Title = strTitle;
        }
    }

    /// <summary>
    /// The category a component is listed under when it is installed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InstallCategoryAttribute : Attribute
    {
        public string Category { get; private set; }

        public InstallCategoryAttribute(string strCategory)
        {
            Category = strCategory;
        }
    }
}
