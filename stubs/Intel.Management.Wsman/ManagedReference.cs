// Stand-in written for this project: references, instances and enumerations of the small
// WS-Management client that replaces the vendor's Intel.Management.Wsman library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Intel.Management.Wsman
{
    internal sealed class ManagedReference : IManagedReference
    {
        private const string Transfer = "http://schemas.xmlsoap.org/ws/2004/09/transfer/";
        private const string Enumeration = "http://schemas.xmlsoap.org/ws/2004/09/enumeration/";
        private static readonly XNamespace A = WsmanConnection.A, W = WsmanConnection.W, N = WsmanConnection.N;
        private readonly WsmanConnection _connection;
        private readonly List<KeyValuePair<string, string>> _selectors;

        internal string ResourceUri { get; }

        internal ManagedReference(WsmanConnection connection, string resourceUri, List<KeyValuePair<string, string>> selectors)
        {
            _connection = connection;
            ResourceUri = resourceUri;
            _selectors = selectors;
        }

        internal XElement SelectorSet()
        {
            if (_selectors.Count == 0)
                return null;
            return new XElement(W + "SelectorSet", _selectors.Select(s => new XElement(W + "Selector", new XAttribute("Name", s.Key), s.Value)));
        }

        // The reference as an endpoint reference, the form a reference-typed property is sent in.
        internal object[] Epr()
        {
            return new object[]
            {
                new XElement(A + "Address", WsmanConnection.Anonymous),
                new XElement(A + "ReferenceParameters", new XElement(W + "ResourceURI", ResourceUri), SelectorSet())
            };
        }

        public IManagedInstance Get()
        {
            return new ManagedInstance(_connection.Send(Transfer + "Get", this, null));
        }

        public IManagedInstance Put(IManagedInstance instance)
        {
            XElement answer = _connection.Send(Transfer + "Put", this, new XElement(((ManagedInstance)instance).Element));
            return answer == null ? instance : new ManagedInstance(answer);
        }

        public IManagedInstance CreateMethodInput(string methodName)
        {
            XNamespace p = ResourceUri;
            return new ManagedInstance(new XElement(p + (methodName + "_INPUT"), new XAttribute(XNamespace.Xmlns + "p", p)));
        }

        public IManagedInstance InvokeMethod(IManagedInstance input)
        {
            XElement element = ((ManagedInstance)input).Element;
            string method = element.Name.LocalName.Substring(0, element.Name.LocalName.Length - "_INPUT".Length);
            return new ManagedInstance(_connection.Send(ResourceUri + "/" + method, this, new XElement(element)));
        }

        public IWsmanEnumeration Enumerate(string dialect, string filter)
        {
            XElement enumerate = new XElement(N + "Enumerate");
            if (filter != null)
                enumerate.Add(new XElement(W + "Filter", new XAttribute("Dialect", dialect), filter));
            XElement answer = _connection.Send(Enumeration + "Enumerate", this, enumerate);
            string context = (string)answer?.Element(N + "EnumerationContext");
            var items = new List<IWsmanItem>();
            while (context != null)
            {
                answer = _connection.Send(Enumeration + "Pull", this, new XElement(N + "Pull", new XElement(N + "EnumerationContext", context)));
                foreach (XElement item in answer.Element(N + "Items")?.Elements() ?? Enumerable.Empty<XElement>())
                    items.Add(new WsmanItem(item));
                context = answer.Element(N + "EndOfSequence") != null ? null : (string)answer.Element(N + "EnumerationContext") ?? context;
            }
            return new WsmanEnumeration(items);
        }
    }

    internal sealed class ManagedInstance : IManagedInstance
    {
        internal XElement Element { get; }

        internal ManagedInstance(XElement element)
        {
            Element = element ?? new XElement("Empty");
        }

        public IWsmanItem GetProperty(string name)
        {
            return new WsmanItem(Element.Elements().FirstOrDefault(e => e.Name.LocalName == name));
        }

        public void SetProperty(string name, object value)
        {
            object content = value is ManagedReference reference ? reference.Epr() : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
            XElement property = new XElement(Element.Name.Namespace + name, content);
            XElement old = Element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            if (old == null)
                Element.Add(property);
            else
                old.ReplaceWith(property);
        }
    }

    internal sealed class WsmanItem : IWsmanItem
    {
        private static readonly XName Nil = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil";
        private readonly XElement _element;

        internal WsmanItem(XElement element)
        {
            _element = element;
        }

        public bool IsNull => _element == null || (string)_element.Attribute(Nil) == "true";

        public IManagedInstance Object => _element == null ? null : new ManagedInstance(_element);

        public override string ToString() => _element == null ? "" : _element.Value;
    }

    internal sealed class WsmanEnumeration : IWsmanEnumeration
    {
        private readonly List<IWsmanItem> _items;
        private int _next;

        internal WsmanEnumeration(List<IWsmanItem> items)
        {
            _items = items;
        }

        public bool HasNext => _next < _items.Count;

        public IEnumerator GetEnumerator()
        {
            while (_next < _items.Count)
                yield return _items[_next++];
        }
    }
}
