// Stand-in written for this project: the managed objects of the AMT stand-in, kept in memory, and
// the WS-Management (SOAP 1.2, WS-Transfer, WS-Enumeration, methods) answers built from them.
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace AmtDevice
{
    public sealed class Instance
    {
        public readonly string Class;
        public readonly string[] Writable;
        public readonly OrderedDictionary<string, string> Properties = new();

        public Instance(string className, string[] writable, params string[] pairs)
        {
            Class = className;
            Writable = writable;
            for (int i = 0; i < pairs.Length; i += 2)
                Properties[pairs[i]] = pairs[i + 1];
        }

        public string ResourceUri => Class.Split('_')[0] switch
        {
            "CIM" => "http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/" + Class,
            "AMT" => "http://intel.com/wbem/wscim/1/amt-schema/1/" + Class,
            _ => "http://intel.com/wbem/wscim/1/ips-schema/1/" + Class,
        };

        public string this[string name]
        {
            get => Properties[name];
            set => Properties[name] = value;
        }

        public XElement ToXml()
        {
            XNamespace g = ResourceUri;
            return new XElement(g + Class, new XAttribute(XNamespace.Xmlns + "g", g), Properties.Select(p => new XElement(g + p.Key, p.Value)));
        }
    }

    public sealed class Firmware
    {
        private const string Transfer = "http://schemas.xmlsoap.org/ws/2004/09/transfer/";
        private const string Enumeration = "http://schemas.xmlsoap.org/ws/2004/09/enumeration/";
        private const string NoRoute = "No route can be determined to reach the destination role defined by the WSAddressing To.";
        private static readonly XNamespace S = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace A = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private static readonly XNamespace W = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd";
        private static readonly XNamespace N = "http://schemas.xmlsoap.org/ws/2004/09/enumeration";
        private static readonly Dictionary<uint, string> PowerNames = new()
        {
            [2] = "on", [3] = "sleep (light)", [4] = "sleep (deep)", [5] = "power cycle (soft)", [6] = "off (hard)", [7] = "hibernate",
            [8] = "off (soft)", [9] = "power cycle (hard)", [10] = "reset", [12] = "graceful off", [14] = "graceful reset",
        };
        private readonly List<Instance> _instances = new();
        private readonly Dictionary<string, List<Instance>> _enumerations = new();
        private readonly object _sync = new();
        private string _code;

        public Firmware(string version, string policy, string screens, bool wiredDown)
        {
            string[] none = [];
            Add("CIM_SoftwareIdentity", none, "InstanceID", "AMT FW Core Version", "VersionString", version, "IsEntity", "true");
            Add("CIM_SoftwareIdentity", none, "InstanceID", "Build Number", "VersionString", "3425", "IsEntity", "true");
            Add("AMT_GeneralSettings", ["HostName"], "ElementName", "Intel(r) AMT: General Settings", "InstanceID", "Intel(r) AMT: General Settings",
                "HostName", Environment.MachineName, "DomainName", "");
            Add("CIM_AssociatedPowerManagementService", none, "PowerState", "2");
            Add("CIM_PowerManagementService", none, "CreationClassName", "CIM_PowerManagementService", "ElementName", "Intel(r) AMT Power Management Service",
                "Name", "Intel(r) AMT Power Management Service", "SystemCreationClassName", "CIM_ComputerSystem", "SystemName", "Intel(r) AMT");
            Add("CIM_ComputerSystem", none, "CreationClassName", "CIM_ComputerSystem", "ElementName", "Managed System", "Name", "ManagedSystem");
            Add("IPS_OptInService", ["OptInCodeTimeout", "OptInDisplayTimeout"], "CreationClassName", "IPS_OptInService", "ElementName", "Intel(r) AMT OptIn Service",
                "Name", "Intel(r) AMT OptIn Service", "SystemName", "Intel(r) AMT", "OptInCodeTimeout", "120", "OptInDisplayTimeout", "300",
                "OptInRequired", policy, "OptInState", "0");
            Add("IPS_SecIOService", ["DefaultScreen"], "CreationClassName", "IPS_SecIOService", "ElementName", "Intel(r) AMT Secure IO Service",
                "Name", "SecIO", "SystemName", "Intel(r) AMT", "DefaultScreen", "0", "NumberOfScreens", screens);
            Add("AMT_EthernetPortSettings", none, "ElementName", "Intel(r) AMT Ethernet Port Settings", "InstanceID", "Intel(r) AMT Ethernet Port Settings 0",
                "LinkIsUp", wiredDown ? "false" : "true", "LinkControl", "2", "LinkPreference", "2");
            Add("AMT_EthernetPortSettings", none, "ElementName", "Intel(r) AMT Ethernet Port Settings", "InstanceID", "Intel(r) AMT Ethernet Port Settings 1",
                "LinkIsUp", "true", "LinkControl", "2", "LinkPreference", "2", "WLANLinkProtectionLevel", "2");
            foreach (string profile in new[] { "Settings home", "Settings office", "User Settings 1" })
                Add("CIM_WiFiEndpointSettings", none, "InstanceID", "Intel(r) AMT:WiFi Endpoint " + profile, "ElementName", profile.Split(' ').Last(),
                    "SSID", "net-" + profile.Split(' ').Last(), "Priority", "1", "AuthenticationMethod", "6", "EncryptionMethod", "4");
            Add("CIM_WiFiEndpoint", none, "CreationClassName", "CIM_WiFiEndpoint", "Name", "WiFi Endpoint 0", "SystemCreationClassName", "CIM_ComputerSystem",
                "SystemName", "Intel(r) AMT", "LANID", "1");
        }

        private void Add(string className, string[] writable, params string[] pairs)
        {
            _instances.Add(new Instance(className, writable, pairs));
        }

        public async Task Handle(HttpContext ctx, string request)
        {
            XElement envelope;
            try
            {
                envelope = (await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted)).Root;
            }
            catch (XmlException)
            {
                Program.Log(request + " 400 not XML");
                ctx.Response.StatusCode = 400;
                return;
            }
            XElement header = envelope.Element(S + "Header");
            string action = (string)header?.Element(A + "Action") ?? "";
            string uri = (string)header?.Element(W + "ResourceURI") ?? "";
            Dictionary<string, string> selectors = header?.Element(W + "SelectorSet")?.Elements(W + "Selector")
                .ToDictionary(s => (string)s.Attribute("Name"), s => s.Value) ?? new();
            XElement input = envelope.Element(S + "Body")?.Elements().FirstOrDefault();
            string className = uri.Substring(uri.LastIndexOf('/') + 1);
            Program.Log($"{request} {action.Substring(action.LastIndexOf('/') + 1)} {className} {string.Join(" AND ", selectors.Select(s => $"{s.Key}='{s.Value}'"))}");

            (string Action, XElement Body) reply;
            lock (_sync)
                reply = Answer(action, uri, className, selectors, input);
            XElement answer = new XElement(S + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "a", A),
                new XAttribute(XNamespace.Xmlns + "w", W), new XAttribute(XNamespace.Xmlns + "n", N),
                new XElement(S + "Header",
                    new XElement(A + "To", "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous"),
                    new XElement(A + "RelatesTo", (string)header?.Element(A + "MessageID")),
                    new XElement(A + "Action", reply.Action),
                    new XElement(A + "MessageID", "uuid:" + Guid.NewGuid().ToString().ToUpperInvariant())),
                new XElement(S + "Body", reply.Body));
            ctx.Response.StatusCode = reply.Body.Name == S + "Fault" ? 400 : 200;
            ctx.Response.ContentType = "application/soap+xml;charset=UTF-8";
            await ctx.Response.WriteAsync(answer.ToString(SaveOptions.DisableFormatting));
        }

        private (string, XElement) Answer(string action, string uri, string className, Dictionary<string, string> selectors, XElement input)
        {
            if (action == Enumeration + "Pull")
            {
                string context = (string)input?.Element(N + "EnumerationContext") ?? "";
                if (!_enumerations.Remove(context, out List<Instance> items))
                    return Fault("n:InvalidEnumerationContext", "The supplied enumeration context is invalid.");
                // All items come back in one Pull with EndOfSequence, and the context is then
                // dropped. MaxElements is ignored, unlike AMT, which can split a long enumeration
                // over several Pulls.
                return (Enumeration + "PullResponse", new XElement(N + "PullResponse",
                    new XElement(N + "Items", items.Select(i => i.ToXml())), new XElement(N + "EndOfSequence")));
            }
            List<Instance> found = _instances.Where(i => i.ResourceUri == uri &&
                selectors.All(s => i.Properties.TryGetValue(s.Key, out string value) && value == s.Value)).ToList();
            if (found.Count == 0)
                return Fault("a:DestinationUnreachable", NoRoute);
            Instance instance = found[0];
            if (action == Transfer + "Get")
                return (Transfer + "GetResponse", instance.ToXml());
            if (action == Transfer + "Put")
            {
                foreach (string name in instance.Writable)
                {
                    XElement value = input?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
                    if (value != null)
                        instance[name] = value.Value;
                }
                Program.Log($"  {className} now: " + string.Join(", ", instance.Writable.Select(w => w + "=" + instance[w])));
                return (Transfer + "PutResponse", instance.ToXml());
            }
            if (action == Enumeration + "Enumerate")
            {
                string context = "uuid:" + Guid.NewGuid().ToString().ToUpperInvariant();
                _enumerations[context] = found;
                return (Enumeration + "EnumerateResponse", new XElement(N + "EnumerateResponse", new XElement(N + "EnumerationContext", context)));
            }
            string method = action.StartsWith(uri + "/") ? action.Substring(uri.Length + 1) : "";
            uint? returnValue = Invoke(instance, method, input);
            if (returnValue == null)
                return Fault("a:ActionNotSupported", "The action is not supported by the service.");
            XNamespace g = uri;
            return (action + "Response", new XElement(g + (method + "_OUTPUT"), new XAttribute(XNamespace.Xmlns + "g", g), new XElement(g + "ReturnValue", returnValue)));
        }

        private static (string, XElement) Fault(string subcode, string reason)
        {
            return (A.NamespaceName + "/fault", new XElement(S + "Fault",
                new XElement(S + "Code", new XElement(S + "Value", "s:Sender"), new XElement(S + "Subcode", new XElement(S + "Value", subcode))),
                new XElement(S + "Reason", new XElement(S + "Text", new XAttribute(XNamespace.Xml + "lang", "en-US"), reason)),
                new XElement(S + "Detail")));
        }

        private uint? Invoke(Instance instance, string method, XElement input)
        {
            XElement Argument(string name) => input?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            uint.TryParse((string)Argument("PowerState"), out uint power);
            uint.TryParse((string)Argument("OptInCode"), out uint code);
            switch (instance.Class + "." + method)
            {
                case "CIM_PowerManagementService.RequestPowerStateChange":
                    bool managedSystem = Argument("ManagedElement")?.Descendants(W + "Selector").Any(s => s.Value == "ManagedSystem") == true;
                    uint next = power switch { 2 or 5 or 9 or 10 or 14 => 2, 3 or 4 or 6 or 7 or 8 => power, 12 => 8, _ => 0 };
                    if (next == 0 || !managedSystem)
                        return 2;
                    // Only the stored PowerState changes here, whereas AMT actually switches the
                    // managed PC.
                    _instances.First(i => i.Class == "CIM_AssociatedPowerManagementService")["PowerState"] = next.ToString();
                    Program.Log($"*** Managed PC: {PowerNames[power]} requested, the PC is now {PowerNames[next]} ***");
                    return 0;
                case "IPS_OptInService.StartOptIn":
                    if (instance["OptInRequired"] == "0")
                        return 2;
                    if (instance["OptInState"] != "0")
                        return 16;
                    instance["OptInState"] = "1";
                    // The code appears in the console log after a fixed two seconds. AMT shows it
                    // on the managed PC's screen instead.
                    _ = Task.Delay(2000).ContinueWith(_ => ShowCode(instance));
                    return 0;
                case "IPS_OptInService.SendOptInCode":
                    if (instance["OptInState"] != "2" || code.ToString("D6") != _code)
                        return 2066;
                    instance["OptInState"] = "3";
                    Program.Log("*** User consent code removed from screen: the right code was entered ***");
                    return 0;
                case "IPS_OptInService.CancelOptIn":
                    if (instance["OptInState"] == "2")
                        Program.Log("*** User consent code removed from screen: consent cancelled ***");
                    instance["OptInState"] = "0";
                    return 0;
                case "AMT_EthernetPortSettings.SetLinkPreference":
                    instance["LinkPreference"] = instance["LinkControl"] = (string)Argument("LinkPreference");
                    return 0;
                case "AMT_EthernetPortSettings.RestoreLinkProtection":
                    return 0;
            }
            return null;
        }

        private void ShowCode(Instance optIn)
        {
            lock (_sync)
            {
                if (optIn["OptInState"] != "1")
                    return;
                _code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                optIn["OptInState"] = "2";
                Program.Log($"*** User consent code on screen: {_code} ***");
            }
        }
    }
}
