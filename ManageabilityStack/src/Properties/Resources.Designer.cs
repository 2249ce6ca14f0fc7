namespace ManageabilityStack.Properties
{
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute(), global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null)) resourceMan = new System.Resources.ResourceManager("ManageabilityStack.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string EventManager_ANYENTITY
        {
            get { return ResourceManager.GetString("EventManager_ANYENTITY", resourceCulture); }
        }

        internal static string EventManager_ANYTYPE
        {
            get { return ResourceManager.GetString("EventManager_ANYTYPE", resourceCulture); }
        }

        internal static string EventManager_ANYSENSOR
        {
            get { return ResourceManager.GetString("EventManager_ANYSENSOR", resourceCulture); }
        }

        internal static string Deassert
        {
            get { return ResourceManager.GetString("Deassert", resourceCulture); }
        }

        internal static string EventManager_DISABLEDFLT
        {
            get { return ResourceManager.GetString("EventManager_DISABLEDFLT", resourceCulture); }
        }

        internal static string EventManager_DONOTHING
        {
            get { return ResourceManager.GetString("EventManager_DONOTHING", resourceCulture); }
        }

        internal static string EventManager_LOGEVT
        {
            get { return ResourceManager.GetString("EventManager_LOGEVT", resourceCulture); }
        }

        internal static string EventManager_ALTEVT
        {
            get { return ResourceManager.GetString("EventManager_ALTEVT", resourceCulture); }
        }

        internal static string WiredInterface
        {
            get { return ResourceManager.GetString("WiredInterface", resourceCulture); }
        }

        internal static string EventManager_LOGALTEVT
        {
            get { return ResourceManager.GetString("EventManager_LOGALTEVT", resourceCulture); }
        }
    }
}
