namespace TorraRo {
    /// <summary>
    ///   Μια ισχυρά τυποποιημένη κλάση πόρων, για αναζήτηση συμβολοσειρών τοπικής εκτίμησης κ.λπ.
    /// </summary>
    // Αυτή η κλάση δημιουργήθηκε αυτόματα από την κλάση StronglyTypedResourceBuilder
    // μέσω ενός εργαλείου όπως το ResGen ή το Visual Studio.
    // Για να προσθέσετε ή να αφαιρέσετε ένα μέλος, επεξεργαστείτε το αρχείο .ResX και, στη συνέχεια, εκτελέστε ξανά το ResGen
    // με την επιλογή /str ή επαναδημιουργήστε το έργο VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class NonResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal NonResources() {
        }
        
        /// <summary>
        ///   Επιστρέφει το αποθηκευμένο στην προσωρινή μνήμη στιγμιότυπο του ResourceManager που χρησιμοποιείται από αυτή την κλάση.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TorraRo.NonResources", typeof(NonResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Αντικαθιστά την ιδιότητα CurrentUICulture του τρέχοντος νήματος για όλες
        ///   τις αναζητήσεις πόρων χρησιμοποιώντας αυτή την κλάση πόρων με ισχυρό τύπο.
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

        internal static string TestToSign {
            get {
                return ResourceManager.GetString("TestToSign", resourceCulture);
            }
        }
    }
}
