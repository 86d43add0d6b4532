using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Intel.Management.Wsman;
using Xunit;

public class WsmanClientTests
{
    private static readonly XNamespace S = "http://www.w3.org/2003/05/soap-envelope";
    private static readonly XNamespace A = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
    private static readonly XNamespace W = "http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd";
    private const string Ips = "http://intel.com/wbem/wscim/1/ips-schema/1/";
    private const string Cim = "http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/";

    [Fact]
    public void SelectQueryBecomesResourceUriAndSelectorsInTheGetEnvelope()
    {
        string reply = "<p:IPS_OptInService xmlns:p=\"" + Ips + "IPS_OptInService\"><p:OptInState>2</p:OptInState></p:IPS_OptInService>";
        IManagedInstance answer = null;
        Sent sent = Exchange(c => answer = c.NewReference("SELECT * FROM IPS_OptInService WHERE Name='Intel(r) AMT OptIn Service' AND SystemName='Intel(r) AMT'").Get(), 200, reply);

        XElement header = sent.Envelope.Element(S + "Header");
        Assert.Equal("application/soap+xml;charset=UTF-8", sent.ContentType);
        Assert.Equal(sent.Address, (string)header.Element(A + "To"));
        Assert.Equal(Ips + "IPS_OptInService", (string)header.Element(W + "ResourceURI"));
        Assert.Equal("http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous", (string)header.Element(A + "ReplyTo").Element(A + "Address"));
        Assert.Equal("http://schemas.xmlsoap.org/ws/2004/09/transfer/Get", (string)header.Element(A + "Action"));
        Assert.StartsWith("uuid:", (string)header.Element(A + "MessageID"));
        Assert.Equal(new[] { "Name=Intel(r) AMT OptIn Service", "SystemName=Intel(r) AMT" },
            header.Element(W + "SelectorSet").Elements(W + "Selector").Select(s => (string)s.Attribute("Name") + "=" + s.Value));
        Assert.Equal("2", answer.GetProperty("OptInState").ToString());
        Assert.True(answer.GetProperty("OptInRequired").IsNull);
    }

    [Fact]
    public void ClassNameBecomesResourceUriWithoutSelectors()
    {
        Sent sent = Exchange(c => c.NewReference("CIM_AssociatedPowerManagementService").Get(), 200, "");

        XElement header = sent.Envelope.Element(S + "Header");
        Assert.Equal(Cim + "CIM_AssociatedPowerManagementService", (string)header.Element(W + "ResourceURI"));
        Assert.Null(header.Element(W + "SelectorSet"));
    }

    [Fact]
    public void MethodInputIsSentWithReferencesAsEndpointReferences()
    {
        string uri = Cim + "CIM_PowerManagementService";
        string reply = "<p:RequestPowerStateChange_OUTPUT xmlns:p=\"" + uri + "\"><p:ReturnValue>0</p:ReturnValue></p:RequestPowerStateChange_OUTPUT>";
        IManagedInstance output = null;
        Sent sent = Exchange(c =>
        {
            IManagedReference service = c.NewReference("SELECT * FROM CIM_PowerManagementService WHERE Name='Intel(r) AMT Power Management Service'");
            IManagedInstance input = service.CreateMethodInput("RequestPowerStateChange");
            input.SetProperty("PowerState", 8u);
            input.SetProperty("ManagedElement", c.NewReference("SELECT * FROM CIM_ComputerSystem WHERE Name='ManagedSystem'"));
            output = service.InvokeMethod(input);
        }, 200, reply);

        Assert.Equal(uri + "/RequestPowerStateChange", (string)sent.Envelope.Element(S + "Header").Element(A + "Action"));
        XNamespace p = uri;
        XElement body = sent.Envelope.Element(S + "Body").Element(p + "RequestPowerStateChange_INPUT");
        Assert.Equal("8", (string)body.Element(p + "PowerState"));
        XElement epr = body.Element(p + "ManagedElement");
        Assert.NotNull(epr.Element(A + "Address"));
        XElement parameters = epr.Element(A + "ReferenceParameters");
        Assert.Equal(Cim + "CIM_ComputerSystem", (string)parameters.Element(W + "ResourceURI"));
        XElement selector = parameters.Element(W + "SelectorSet").Element(W + "Selector");
        Assert.Equal("Name=ManagedSystem", (string)selector.Attribute("Name") + "=" + selector.Value);
        Assert.Equal("0", output.GetProperty("ReturnValue").ToString());
    }

    [Fact]
    public void SoapFaultBecomesWsmanExceptionWithTheReason()
    {
        const string reason = "No route can be determined to reach the destination role defined by the WSAddressing To.";
        string fault = "<s:Fault xmlns:s=\"" + S + "\"><s:Code><s:Value>s:Sender</s:Value></s:Code><s:Reason><s:Text xml:lang=\"en-US\">" + reason + "</s:Text></s:Reason></s:Fault>";
        WsmanException ex = null;
        Exchange(c => ex = Assert.Throws<WsmanException>(() => c.NewReference("AMT_GeneralSettings").Get()), 400, fault);

        Assert.Equal(reason, ex.Message);
        Assert.Equal(reason, ex.InnerException.Message);
    }

    [Fact]
    public void RefusedConnectionHasTheMessageThePollerLooksFor()
    {
        var connection = new WsmanConnection { Address = "http://127.0.0.1:" + FreePort() + "/wsman", Username = "admin", Password = Secure("x") };

        var ex = Assert.Throws<WsmanException>(() => connection.NewReference("AMT_GeneralSettings").Get());

        Assert.Equal("Unable to connect to the remote server", ex.Message);
        Assert.Equal("Unable to connect to the remote server", Assert.IsType<WebException>(ex.InnerException).Message);
    }

    [Fact]
    public void GetPutInvokeAndEnumerateWorkAgainstTheStandInWithDigest()
    {
        string state = Path.Combine(Path.GetTempPath(), "amtdevice-tests");
        using (new StandIn("--state-dir", state))
        {
            IWsmanConnection c = new WsmanConnection { Address = "http://127.0.0.1:16992/wsman", Username = "admin", Password = Secure("P@ssw0rd1") };

            Assert.NotEqual("", c.NewReference("AMT_GeneralSettings").Get().GetProperty("HostName").ToString());
            IManagedReference secIO = c.NewReference("SELECT * FROM IPS_SecIOService WHERE Name='SecIO'");
            IManagedInstance screen = secIO.Get();
            screen.SetProperty("DefaultScreen", "2");
            secIO.Put(screen);
            Assert.Equal("2", secIO.Get().GetProperty("DefaultScreen").ToString());
            IManagedReference port = c.NewReference("SELECT * FROM AMT_EthernetPortSettings WHERE InstanceID='Intel(r) AMT Ethernet Port Settings 1'");
            IManagedInstance input = port.CreateMethodInput("SetLinkPreference");
            input.SetProperty("LinkPreference", "1");
            input.SetProperty("Timeout", "30");
            Assert.Equal("0", port.InvokeMethod(input).GetProperty("ReturnValue").ToString());
            Assert.Equal("1", port.Get().GetProperty("LinkControl").ToString());
            IWsmanEnumeration profiles = c.NewReference("CIM_WiFiEndpointSettings").Enumerate("http://schemas.dmtf.org/wbem/wsman/1/wsman/SelectorFilter", null);
            Assert.True(profiles.HasNext);
            Assert.Contains("Intel(r) AMT:WiFi Endpoint User Settings 1", profiles.Cast<IWsmanItem>().Select(i => i.Object.GetProperty("InstanceID").ToString()));
            Assert.False(profiles.HasNext);
        }
    }

    private sealed class Sent
    {
        public string Address, ContentType;
        public XElement Envelope;
    }

    // Runs one client call against a one-shot local listener that records the request and answers with the given body.
    private static Sent Exchange(Action<IWsmanConnection> call, int status, string replyBody)
    {
        var sent = new Sent { Address = "http://127.0.0.1:" + FreePort() + "/wsman" };
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add(sent.Address.Replace("wsman", ""));
            listener.Start();
            Task client = Task.Run(() => call(new WsmanConnection { Address = sent.Address, Username = "admin", Password = Secure("x") }));
            Task<HttpListenerContext> request = listener.GetContextAsync();
            if (Task.WaitAny(request, client) == 1)
                client.GetAwaiter().GetResult();
            HttpListenerContext ctx = request.Result;
            sent.ContentType = ctx.Request.ContentType;
            sent.Envelope = XElement.Load(ctx.Request.InputStream);
            byte[] reply = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"" + S + "\"><s:Header/><s:Body>" + replyBody + "</s:Body></s:Envelope>");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/soap+xml;charset=UTF-8";
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
            client.GetAwaiter().GetResult();
        }
        return sent;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static SecureString Secure(string text)
    {
        var secure = new SecureString();
        foreach (char c in text)
            secure.AppendChar(c);
        return secure;
    }
}
