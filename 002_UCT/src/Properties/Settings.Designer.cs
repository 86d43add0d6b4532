namespace UCT.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HOST_NAME
        {
            get
            {
                return ((string)(this["HOST_NAME"]));
            }
            set
            {
                this["HOST_NAME"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin")]
        public string USER_NAME
        {
            get
            {
                return ((string)(this["USER_NAME"]));
            }
            set
            {
                this["USER_NAME"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KRB_ENABLE
        {
            get
            {
                return ((bool)(this["KRB_ENABLE"]));
            }
            set
            {
                this["KRB_ENABLE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TLS_ENABLE
        {
            get
            {
                return ((bool)(this["TLS_ENABLE"]));
            }
            set
            {
                this["TLS_ENABLE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MTLS_ENABLE
        {
            get
            {
                return ((bool)(this["MTLS_ENABLE"]));
            }
            set
            {
                this["MTLS_ENABLE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CLIENT_CERTIFICATE
        {
            get
            {
                return ((string)(this["CLIENT_CERTIFICATE"]));
            }
            set
            {
                this["CLIENT_CERTIFICATE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool USE_CIRA
        {
            get
            {
                return ((bool)(this["USE_CIRA"]));
            }
            set
            {
                this["USE_CIRA"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PROXY_HOSTNAME
        {
            get
            {
                return ((string)(this["PROXY_HOSTNAME"]));
            }
            set
            {
                this["PROXY_HOSTNAME"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PROXY_PORT
        {
            get
            {
                return ((string)(this["PROXY_PORT"]));
            }
            set
            {
                this["PROXY_PORT"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PROXY_USERNAME
        {
            get
            {
                return ((string)(this["PROXY_USERNAME"]));
            }
            set
            {
                this["PROXY_USERNAME"] = value;
            }
        }
    }
}
