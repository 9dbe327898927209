namespace Melvavik.CertBoat {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melvavik.CertBoat.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ApplyFailure {
            get {
                return ResourceManager.GetString("ApplyFailure", resourceCulture);
            }
        }
        
        internal static string ApplySuccess {
            get {
                return ResourceManager.GetString("ApplySuccess", resourceCulture);
            }
        }
        
        internal static string DownloadFailure {
            get {
                return ResourceManager.GetString("DownloadFailure", resourceCulture);
            }
        }
        
        internal static string ExtractFailure {
            get {
                return ResourceManager.GetString("ExtractFailure", resourceCulture);
            }
        }
        
        internal static string ExtractFileNotFound {
            get {
                return ResourceManager.GetString("ExtractFileNotFound", resourceCulture);
            }
        }
        
        internal static string ExtractMultipleFilesFound {
            get {
                return ResourceManager.GetString("ExtractMultipleFilesFound", resourceCulture);
            }
        }
        
        internal static string ExtractTooLarge {
            get {
                return ResourceManager.GetString("ExtractTooLarge", resourceCulture);
            }
        }
        
        internal static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        internal static string InvalidUri {
            get {
                return ResourceManager.GetString("InvalidUri", resourceCulture);
            }
        }
        
        internal static string NoCabinetUris {
            get {
                return ResourceManager.GetString("NoCabinetUris", resourceCulture);
            }
        }
        
        internal static string ScheduledTaskComment {
            get {
                return ResourceManager.GetString("ScheduledTaskComment", resourceCulture);
            }
        }
        
        internal static string ScheduledTaskName {
            get {
                return ResourceManager.GetString("ScheduledTaskName", resourceCulture);
            }
        }
        
        internal static string UnknownArgument {
            get {
                return ResourceManager.GetString("UnknownArgument", resourceCulture);
            }
        }
        
        internal static string UnsupportedExecutablePath {
            get {
                return ResourceManager.GetString("UnsupportedExecutablePath", resourceCulture);
            }
        }
    }
}
