namespace QRLib.Properties {
    ///<summary>
    /// Resources'Helper
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {

        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QRLib.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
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

        /// <summary>
        /// Диапазоны байтов уровня 15
        /// </summary>
        public static string QrCodeRanges15
        {
            get
            {
                return ResourceManager.GetString("QrCodeRanges15", resourceCulture);
            }
        }
        /// <summary>
        /// Диапазоны байтов уровня 25
        /// </summary>
        public static string QrCodeRanges25
        {
            get
            {
                return ResourceManager.GetString("QrCodeRanges25", resourceCulture);
            }
        }
        /// <summary>
        /// Диапазоны байтов уровня 30
        /// </summary>
        public static string QrCodeRanges30
        {
            get
            {
                return ResourceManager.GetString("QrCodeRanges30", resourceCulture);
            }
        }
        /// <summary>
        /// Диапазоны байтов уровня 7
        /// </summary>
        public static string QrCodeRanges7
        {
            get
            {
                return ResourceManager.GetString("QrCodeRanges7", resourceCulture);
            }
        }
    }
}
