namespace Libs.ResourceLabels {
    /// <summary>
    ///   Uma classe de recurso fortemente tipado para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen
    // novamente com a opção /str, ou recrie o projeto VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CommonLabelsMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonLabelsMessages() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por esta classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Libs.ResourceLabels.CommonLabelsMessages", typeof(CommonLabelsMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos, usando essa classe de recurso fortemente tipado.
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
        
        internal static string appIsAlreadyRunning {
            get {
                return ResourceManager.GetString("appIsAlreadyRunning", resourceCulture);
            }
        }
        
        internal static string btnCancel {
            get {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }
        
        internal static string btnNo {
            get {
                return ResourceManager.GetString("btnNo", resourceCulture);
            }
        }
        
        internal static string btnYes {
            get {
                return ResourceManager.GetString("btnYes", resourceCulture);
            }
        }
        
        internal static string databaseNotFound {
            get {
                return ResourceManager.GetString("databaseNotFound", resourceCulture);
            }
        }
        
        internal static string errorLoadingEvent {
            get {
                return ResourceManager.GetString("errorLoadingEvent", resourceCulture);
            }
        }
        
        internal static string errorQueryingDb {
            get {
                return ResourceManager.GetString("errorQueryingDb", resourceCulture);
            }
        }
        
        internal static string errorStartingSystem {
            get {
                return ResourceManager.GetString("errorStartingSystem", resourceCulture);
            }
        }
        
        internal static string FailEnabligLogFile {
            get {
                return ResourceManager.GetString("FailEnabligLogFile", resourceCulture);
            }
        }
        
        internal static string lblError {
            get {
                return ResourceManager.GetString("lblError", resourceCulture);
            }
        }
        
        internal static string lblInformation {
            get {
                return ResourceManager.GetString("lblInformation", resourceCulture);
            }
        }
        
        internal static string lblSuccess {
            get {
                return ResourceManager.GetString("lblSuccess", resourceCulture);
            }
        }
        
        internal static string lblWarning {
            get {
                return ResourceManager.GetString("lblWarning", resourceCulture);
            }
        }
        
        internal static string NoRegisteredPos {
            get {
                return ResourceManager.GetString("NoRegisteredPos", resourceCulture);
            }
        }
        
        internal static string redefDbSettings {
            get {
                return ResourceManager.GetString("redefDbSettings", resourceCulture);
            }
        }
        
        internal static string userHasNoPermission {
            get {
                return ResourceManager.GetString("userHasNoPermission", resourceCulture);
            }
        }
    }
}
