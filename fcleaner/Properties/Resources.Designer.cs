namespace fcleaner.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("fcleaner.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string CsvFilter
        {
            get
            {
                return ResourceManager.GetString("CsvFilter", resourceCulture);
            }
        }

        internal static string DemoDescr
        {
            get
            {
                return ResourceManager.GetString("DemoDescr", resourceCulture);
            }
        }

        internal static string HtmlFilter
        {
            get
            {
                return ResourceManager.GetString("HtmlFilter", resourceCulture);
            }
        }

        internal static string Limitation
        {
            get
            {
                return ResourceManager.GetString("Limitation", resourceCulture);
            }
        }

        internal static string PrName
        {
            get
            {
                return ResourceManager.GetString("PrName", resourceCulture);
            }
        }

        internal static string ProductURL
        {
            get
            {
                return ResourceManager.GetString("ProductURL", resourceCulture);
            }
        }

        internal static string ProjFilter
        {
            get
            {
                return ResourceManager.GetString("ProjFilter", resourceCulture);
            }
        }

        internal static string StdCmdLine
        {
            get
            {
                return ResourceManager.GetString("StdCmdLine", resourceCulture);
            }
        }

        internal static string SupportMail
        {
            get
            {
                return ResourceManager.GetString("SupportMail", resourceCulture);
            }
        }

        internal static string TextFilter
        {
            get
            {
                return ResourceManager.GetString("TextFilter", resourceCulture);
            }
        }

        internal static string UnsavedProject
        {
            get
            {
                return ResourceManager.GetString("UnsavedProject", resourceCulture);
            }
        }

        internal static string Warning
        {
            get
            {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
