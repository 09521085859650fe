/*
 * Base for loaders that read an XML text asset from Resources into lists of items grouped by tag.
 * The root element must have the expected name, and each of its children must be a group with a
 * tag attribute. The subclass's LoadItem turns each child of a group into an item, which is
 * appended to that tag's list. Groups sharing a tag add to one list. GetAnalyticsEventDesc lets a
 * subclass read an item's optional analytics element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Object = UnityEngine.Object;

namespace Galtenor {
    namespace Engine {
        namespace Tools {
            public abstract class XmlLoader<T> {
                protected Dictionary<string, List<T>> itemsByTag = new Dictionary<string, List<T>>();
                string rootNodeName;

                /// <summary>
                /// Leaves loading to the subclass, which calls Load or LoadFromString itself.
                /// </summary>
                protected XmlLoader() {
                }

                protected XmlLoader(string foldername, string filename, string rootNodeName) {
                    // Load runs inside the base constructor, so the overridden LoadFromXmlDoc,
                    // LoadGroup and LoadItem are called before the subclass's constructor body has
                    // run.
                    Load(foldername, filename, rootNodeName);
                }

                public IDictionary<string, List<T>> ItemsByTag { get { return this.itemsByTag; } }

                protected void Load(string foldername, string filename, string rootNodeName) {
                    this.rootNodeName = rootNodeName;
                    filename = Path.GetFileNameWithoutExtension(filename); //without .xml extension for Unity's sake

                    // For example, folder Data\Cards and file cards.xml give the Resources path
                    // Data/Cards/cards on any platform.
                    var path = Path.Combine(foldername, filename).Replace('\\', '/');
                    // If no asset exists at that path, Resources.Load returns null and reading its
                    // text throws.
                    var textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(path);
                    LoadFromString(textAsset.text);
                }

                protected void LoadFromString(string text) {
                    var doc = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by the text are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(text);

                    LoadFromXmlDoc(doc);
                }

                protected virtual void LoadFromXmlDoc(XmlDocument xmlDoc) {
                    // Takes the root element of the document; a leading XML declaration or comment
                    // is skipped.
                    var cards = xmlDoc.DocumentElement;
                    if (cards.Name != this.rootNodeName) {
                        throw new LoadException("root node is not <{0}>, but {1}", this.rootNodeName, cards.Name);
                    }

                    var groupNodes = cards.ChildNodes;
                    // Every child node counts, so an XML comment inside the root element has the
                    // name #comment and fails the group check.
                    foreach (XmlNode node in groupNodes) {
                        LoadGroup(node);
                    }
                }

                protected virtual void LoadGroup(XmlNode groupNode) {
                    if (groupNode.Name != "group") {
                        throw new LoadException("<group> expected, <{0}> found", groupNode.Name);
                    }

                    var tagAttribute = groupNode.Attributes["tag"];
                    if (tagAttribute == null) {
                        throw new LoadException("<group> tag attribute is not defined");
                    }
                    var tag = tagAttribute.Value;
                    List<T> cardList;
                    // A tag seen in an earlier group reuses its list, so items accumulate across
                    // groups and across repeated loads into the same loader.
                    if (!this.itemsByTag.TryGetValue(tag, out cardList)) {
                        this.itemsByTag.Add(tag, cardList = new FastList<T>(32));
                    }

                    var cardNodes = groupNode.ChildNodes;
                    // Every node inside a group is passed to LoadItem, comments included.
                    foreach (XmlNode node in cardNodes) {
                        var card = LoadItem(node, groupNode);
                        cardList.Add(card);
                    }
                }

                protected abstract T LoadItem(XmlNode itemNode, XmlNode groupNode);

                public class LoadException : Exception {
                    public LoadException(string message) : base(message) {
                    }

                    public LoadException(string format, params object[] args) : base(string.Format(format, args)) {
                    }
                }

                /// <summary>
                /// Subclasses override this to give a category for analytics elements that lack
                /// one.
                /// </summary>
                protected virtual string GetCommonAnalyticsCategory() {
                    return null;
                }

                protected Galtenor.Analytics.EventDesc GetAnalyticsEventDesc(XmlNode itemNode) {
                    XmlNode analyticsNode = itemNode["analytics"];
                    if (analyticsNode == null) {
                        return null;
                    }

                    string category = this.GetCommonAnalyticsCategory();
                    var categoryAttr = analyticsNode.Attributes["category"];
                    // A category attribute overrides the common category; at least one of the two
                    // must exist.
                    if (category == null && categoryAttr == null) {
                        throw new LoadException("<analytics> category attribute is not defined and common category is not defined");
                    }

                    if (categoryAttr != null) {
                        category = categoryAttr.Value;
                    }

                    var actionAttr = analyticsNode.Attributes["action"];
                    if (actionAttr == null) {
                        throw new LoadException("<analytics> action attribute is not defined");
                    }

                    var result = new Galtenor.Analytics.EventDesc() {
                        category = category,
                        action = actionAttr.Value,
                    };

                    var labelAttr = analyticsNode.Attributes["label"];
                    if (labelAttr != null) {
                        result.label = labelAttr.Value;
                    }

                    // The value is optional, but when present it must parse as a long: value="15"
                    // sets value 15 and reportValue true, while "1.5" throws.
                    var valueAttr = analyticsNode.Attributes["value"];
                    if (valueAttr != null) {
                        long longValue;
                        if (long.TryParse(valueAttr.Value, out longValue)) {
                            result.value = longValue;
                            result.reportValue = true;
                        } else {
                            throw new LoadException("<analytics> value attribute is defined, but is not Int64 (aka long)");
                        }
                    }

                    return result;
                }
            }
        }
    }
}
