/*
 * Reads purchase descriptions from XML through XmlLoader, whose base is given the "purchases"
 * name. Each <purchase> must carry id and type attributes and title and description children. Icon
 * and spritesheet are optional, and a missing spritesheet is taken from the group node. Any
 * missing or unknown required part raises a LoadException that names it.
 */
using Galtenor.Engine.Tools;
using System;
using System.Xml;
using UnityEngine;

namespace Galtenor.Engine.Purchases
{
    /// <summary>
    /// Plain data read from one &lt;purchase&gt; element; icon and spritesheet may be null.
    /// </summary>
    public class PurchaseDesc
    {
        public string id;
        public string title;
        public string description;
        public string icon;
        public string spritesheet;
        public PurchaseDescType type;
    }

    public class PurchasesXml : XmlLoader<PurchaseDesc>
    {
        public PurchasesXml(string path, string filename)
            : base(path, filename, "purchases")
        {
        }

        protected override PurchaseDesc LoadItem(XmlNode itemNode, XmlNode groupNode)
        {
            // Any other element name throws rather than being skipped.
            if (itemNode.Name != "purchase")
                throw new LoadException("<purchase> expected, <{0}> found", itemNode.Name);

            // The XmlNode indexer returns the first child element with that name; its text may be
            // empty and is not checked.
            XmlNode titleNode = itemNode["title"];
            if (titleNode == null)
                throw new LoadException("<purchase><title> node is not defined");

            XmlNode descrNode = itemNode["description"];
            if (descrNode == null)
                throw new LoadException("<purchase><description> node is not defined");

            XmlAttribute idAttr = itemNode.Attributes["id"];
            if (idAttr == null)
                throw new LoadException("<purchase> id attribute is not defined");

            string id = idAttr.Value;
            string title = titleNode.InnerText;
            string descr = descrNode.InnerText;

            XmlAttribute typeAttr = itemNode.Attributes["type"];
            if (typeAttr == null)
                throw new LoadException("<purchase> type attribute is not defined");

            PurchaseDescType type;
            // Only the exact lowercase values group and single are accepted.
            switch (typeAttr.Value)
            {
                case "group":
                    type = PurchaseDescType.Group;
                    break;

                case "single":
                    type = PurchaseDescType.Single;
                    break;
                default:
                    throw new LoadException("<purchase> type unknown : {0}", typeAttr.Value);
            }

            string icon = null;
            var iconNode = itemNode["icon"];
            if (iconNode != null)
            {
                icon = iconNode.InnerText;
            }

            string spritesheet = null;
            var spritesheetNode = itemNode["spritesheet"];
            if (spritesheetNode != null)
            {
                spritesheet = spritesheetNode.InnerText;
            }

            // An empty spritesheet element counts as absent, so the group's spritesheet attribute
            // applies. For example, <spritesheet/> inside a group with spritesheet="ui" yields
            // "ui". With no group attribute, the value stays empty.
            if (string.IsNullOrEmpty(spritesheet))
            {
                var groupSpritesheetAttribute = groupNode.Attributes["spritesheet"];
                if (groupSpritesheetAttribute != null)
                    spritesheet = groupSpritesheetAttribute.Value;
            }

            PurchaseDesc purchDesc = new PurchaseDesc() {
                id = id,
                title = title,
                description = descr,
                icon = icon,
                spritesheet = spritesheet,
                type = type
            };

            return purchDesc;
        }
    }
}
