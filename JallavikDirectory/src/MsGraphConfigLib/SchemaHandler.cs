namespace Jallavik.Directory.MsGraphConfigLib
{
    using System;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    /// <summary>
    /// dirty fix for base attribute
    /// </summary>
    internal class SchemaHandler
    {
        /// <summary>
        /// rgx to analyse collection type
        /// </summary>
        private static Regex _rgxCollection = new Regex("Collection\\(([a-zA-Z0-9_\\.]*)\\)", RegexOptions.Compiled);
        
        /// <summary>
        /// root namespace mgr
        /// </summary>
        private XmlNamespaceManager _nsmgr;

        /// <summary>
        /// root
        /// </summary>
        private XElement _content;

        /// <summary>
        /// construct new instance
        /// </summary>
        /// <param name="nsmgr">root namespace mgr</param>
        /// <param name="content">root</param>
        public SchemaHandler(XmlNamespaceManager nsmgr, XElement content)
        {
            _nsmgr = nsmgr;
            _content = content;
        }

        /// <summary>
        /// resolve base type
        /// </summary>
        /// <param name="entity">current element</param>
        public void ResolveBaseType(ref XElement entity)
        {
            // root entity
            var attr = entity.Attribute("BaseType");
            // Only base types prefixed "graph." are resolved. Any other BaseType is left as a
            // plain attribute.
            if (null != attr)
            {
                // strip prefix
                if (attr.Value.StartsWith("graph."))
                {
                    var type = attr.Value.Substring("graph.".Length);

                    // search entity with type
                    var element = _content.XPathSelectElement("//graph:EntityType[@Name='" + type + "']", _nsmgr);
                    if (null != element)
                    {
                        // A copy is inserted so the loaded document stays unchanged. The same base
                        // can then be merged into several entities.
                        var baseEntity = new XElement(element);
                        // This recurses up the inheritance chain, so each base ends up nested
                        // inside its derived type's copy.
                        ResolveBaseType(ref baseEntity);
                        // The base copy goes in as the first child so inherited members come
                        // before the entity's own, also when it has none of its own.
                        entity.AddFirst(baseEntity);
                    }
                }
            }
        }

        /// <summary>
        /// walk inside for complex type
        /// </summary>
        /// <param name="element">metadata node</param>
        public void ResolveComplexType(ref XElement element)
        {
            // server doc style ?
            var search = ".//graph:Property[starts-with(@Type, 'graph.')]" + " | " + ".//graph:Property[starts-with(@Type, 'Collection(graph.')]";
            // This matches properties typed "graph.x" or "Collection(graph.x)" anywhere below the
            // element, including inside merged base types.
            var properties = element.XPathSelectElements(search, _nsmgr);
            foreach (var property in properties)
            {
                // eg 'graph.attendee'
                var typeEntry = property.Attribute("Type");
                var type = typeEntry.Value;                

                // resolve collections
                var matches = _rgxCollection.Matches(typeEntry.Value);
                // For example, "Collection(graph.attendee)" gives "graph.attendee". A plain type
                // keeps its value unchanged.
                if (matches.Count == 1)
                {
                    type = matches[0].Groups[1].Value;
                }

                // remove namespace prefix
                type = type.Substring("graph.".Length);

                #region [ complex type ]

                // search type in current root                
                var search_complex = "//graph:ComplexType[@Name='" + type + "']";
                var complexType = _content.XPathSelectElement(search_complex, _nsmgr);
                if (null != complexType)
                {
                    // A complex type is added at most once per element, even when several
                    // properties use it, and never inside itself.
                    if (null == element.XPathSelectElement("ancestor-or-self::graph:ComplexType[@Name='" + type + "'] | .//graph:ComplexType[@Name='" + type + "']", _nsmgr))
                    {
                        var complexChild = new XElement(complexType);
                        // Added types go after all existing children, so the element's own members
                        // stay first. It is added before it is resolved, so the check above sees it.
                        element.LastNode.AddAfterSelf(complexChild);
                        ResolveBaseType(ref complexChild);
                        ResolveComplexType(ref complexChild);
                    }
                }
                #endregion

                #region [ enum type ]
                // search type in current root
                var search_enum = "//graph:EnumType[@Name='" + type + "']";
                // The complex and enum lookups run independently. Enum types are copied without
                // further resolution.
                var enumType = _content.XPathSelectElement(search_enum, _nsmgr);
                if (null != enumType)
                {
                    if (null == element.XPathSelectElement(".//graph:EnumType[@Name='" + type + "']", _nsmgr))
                    {
                        element.LastNode.AddAfterSelf(new XElement(enumType));
                    }
                }
                #endregion
            }
        }
    }
}
