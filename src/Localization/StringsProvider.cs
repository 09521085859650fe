/*
 * Loads the "Localization/strings" JSON resource and flattens it into a dictionary from dotted
 * keys to text for the current language and platform tags. Keys nest as objects down to a language
 * object, whose properties use the text itself as the name and an array of tags as the value; the
 * first text whose tags match the environment is kept. With buildTree set, the same nesting is
 * mirrored into a KeyTreeNode tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Galtenor.Engine;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Galtenor.Localization
{
	public class StringsProvider : IStringsProvider
	{
		public class ParseStringsException : Exception
		{
			public ParseStringsException(string message, Exception innerException = null) : base(message, innerException) { }
		}

		/// <summary>
		/// Node of the optional key tree; the root has a null key, and isLangNode marks a node
		/// whose children are language objects.
		/// </summary>
		public class KeyTreeNode
		{
			public string key;
			public KeyTreeNode parent;
			public List<KeyTreeNode> children;
			public bool isLangNode;
			public bool IsRoot { get { return key == null; } }
			public bool HasChildren { get { return children != null && children.Count > 0; } }

			public KeyTreeNode AddChild(string key)
			{
				if (children == null)
				{
					children = new List<KeyTreeNode>(16);
				}
				var node = new KeyTreeNode()
				{
					key = key,
					parent = this
				};
				children.Add(node);
				return node;
			}

			public KeyTreeNode FindChild(string key)
			{
				if (children == null)
				{
					return null;
				}
				foreach (var child in children)
				{
					if (string.Equals(child.key, key))
					{
						return child;
					}
				}
				return null;
			}

			public IEnumerable<KeyTreeNode> FindChilds(string keyStartsWith)
			{
				if (children == null)
				{
					yield break;
				}
				foreach (var ch in children)
				{
					if (ch.key.StartsWith(keyStartsWith))
					{
						yield return ch;
					}
				}
			}

			/// <summary>
			/// Walks one child per path segment from this node; an empty path returns this node,
			/// and any missing segment returns null.
			/// </summary>
			public KeyTreeNode FindNode(string[] path)
			{
				if (path == null)
				{
					return null;
				}
				var cn = this;
				foreach (var step in path)
				{
					cn = cn.FindChild(step);
					if (cn == null)
					{
						return null;
					}
				}
				return cn;
			}
		}

		private readonly IEnvironmentInfo envInfo;
		private bool buildTree;
        private TextAsset stringsAsset;

        private KeyTreeNode rootNode;
		private StringBuilder sb = new StringBuilder(1024);
		private Dictionary<string, string> strings = new Dictionary<string, string>(1024);

		public StringsProvider(IEnvironmentInfo envInfo, bool silent = false, bool buildTree = false)
		{
			this.envInfo = envInfo;
			this.buildTree = buildTree;
			if (buildTree)
			{
				rootNode = new KeyTreeNode();
			}

            if (!silent)
            {
            }

            TextAsset jsonTextAsset = Resources.Load<TextAsset>("Localization/strings");
            Parse(jsonTextAsset.text);
            stringsAsset = jsonTextAsset;
        }

		/// <summary>
		/// A missing key returns the key itself, so an untranslated entry shows its key text.
		/// </summary>
		string IStringsProvider.GetResource(string key)
		{
			string val;
			if (strings.TryGetValue(key, out val))
			{
				return val;
			}
			return key;
		}

        public TextAsset StringsAsset { get { return stringsAsset; } }

		private void Parse(string text)
		{
			JObject root;
			try
			{
				 root = JObject.Parse(text);
			}
			catch (Exception e)
			{
				throw new ParseStringsException("error parsing json", e);
			}
			TraverseObject(root, null, -1, 0, 0, rootNode);
		}

		/// <summary>
		/// Worked example, language "en-us", tag "Android": for {"menu": {"title": {"en-us":
		/// {"Play": ["Daydream"], "Start": ["Android"]}}}} the builder grows to "menu.title.en-us"
		/// at depth 3; "Play" misses its tags and is skipped, "Start" hits, the builder is cut back
		/// to sbPrevLength, the length of "menu.title", and "menu.title" maps to "Start".
		/// </summary>
		private void TraverseObject(JObject jo, string prevKey, int sbPrevLength, int sbLength, int depth, KeyTreeNode parentNode)
		{
			var captureAllowed = false;
			foreach (var prop in jo)
			{
                KeyTreeNode childNode = null;
                if (parentNode != null)
                {
                    childNode = parentNode.AddChild(prop.Key);
                }
				if (prop.Value.Type == Newtonsoft.Json.Linq.JTokenType.Array)
				{
					// A text array needs a key level and a language level above it, so arrays at
					// depth 0 or 1 are rejected.
					if (depth <= 1)
					{
						throw new ParseStringsException("resource should be placed deeper in tree (key => language => resource): " + sb.ToString());
					}
					if (parentNode != null)
					{
						parentNode.parent.isLangNode = true;
					}
					// The language test runs on the object's first array; when it fails the whole
					// language object is skipped by returning.
					if (captureAllowed || (captureAllowed = envInfo.LanguageEquals(prevKey)))
					{
						var ja = prop.Value as JArray;
						if (TagsHit(ja))
						{
							sb.Length = sbPrevLength;
							string key = sb.ToString();
							var value = prop.Key;
							// A second entry under the same dotted key makes Dictionary.Add throw
							// ArgumentException.
							strings.Add(key, value);
							return;
						}
						continue;
					}
					return;
				}
				var joChild = prop.Value as JObject;
				if (joChild == null)
				{
					throw new ParseStringsException("child should be object: " + sb.ToString());
				}
				sb.Length = sbLength;
				if (sb.Length > 0)
				{
					sb.Append('.');
				}
				sb.Append(prop.Key);
				TraverseObject(joChild, prop.Key, sbLength, sb.Length, depth + 1, childNode);
			}
			// Capture still set here means the language matched but no text carried a matching
			// tag.
			if (captureAllowed)
			{
				sb.Length = sbPrevLength;
				string key = sb.ToString();
				throw new ParseStringsException(string.Format("resource '{0}' not found for current platform tags: {1}", key, TagsListToString()));
			}
		}

		/// <summary>
		/// Joins the tags as "A, B" by trimming the final separator; it reuses the shared builder
		/// and runs only just before an exception ends parsing.
		/// </summary>
		private string TagsListToString()
		{
			sb.Length = 0;
			foreach (var tag in envInfo.Tags)
			{
				sb.AppendFormat("{0}, ", tag);
			}
			if (sb.Length > 0)
			{
				sb.Length -= 2;
				return sb.ToString();
			}
			return "<!!!no_tags!!!>";
		}

		/// <summary>
		/// Returns on the first tag the environment has; an empty array never matches, and a
		/// non-string element throws only if reached before a match.
		/// </summary>
		private bool TagsHit(JArray jArray)
		{
			foreach (var el in jArray)
			{
				if (el.Type != JTokenType.String)
				{
					throw new ParseStringsException("tag is not a string");
				}
				if (envInfo.HasTag(el.Value<string>()))
				{
					return true;
				}
			}
			return false;
		}

        public bool TryGetValue(string key, out string val)
        {
            return strings.TryGetValue(key, out val);
        }

		public KeyTreeNode RootNode { get { return rootNode; } }
	}
}
