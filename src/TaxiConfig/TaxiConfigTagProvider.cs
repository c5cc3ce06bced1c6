/*
 * Resolves a tag by its leading segments against a small tree of named nodes, where a TagHandler
 * node turns the rest of the tag into a string or a NetworkEndPoint through its callbacks. The
 * constructor registers the only handler, "DSN", whose string callback asks Config for a DSN; it
 * has no endpoint callback, so endpoint lookups through it yield null.
 */
using System;
using System.Data.OleDb;

using log4net;

using MelbeMex.Sys.IO.Network;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.TagExpansion;
using System.Collections.Generic;

namespace MelbeMex.Sys.TaxiConfig
{
    /// <summary>
    /// Provides Tag Expansion capabilities from the TaxiConfig file (DSNs etc)
    /// </summary>
    public class TaxiConfigTagProvider : ProviderBaseClass, ITagExpansionProvider
    {
        /// <summary>
        /// Base of the tag tree; the tag is the key a node is stored under in its parent.
        /// </summary>
        internal abstract class TagNode
        {
            private String _tag = null;

            public TagNode(String tag)
            {
                _tag = tag;
            }

            public String Tag
            {
                get { return (_tag); }
            }
        }

        internal class TagTreeNode : TagNode
        {
            private Dictionary<String, TagNode> _tagNodes = new Dictionary<String, TagNode>();

            public TagTreeNode(String tag) : base(tag) { }

            /// <summary>
            /// Dictionary.Add throws ArgumentException when a child with the same tag already
            /// exists; otherwise the added node is returned.
            /// </summary>
            public TagNode AddChild(TagNode node)
            {
                _tagNodes.Add(node.Tag, node);
                return node;
            }

            /// <summary>
            /// Returns null for an unknown tag; lookups are case-sensitive under the default string
            /// comparer.
            /// </summary>
            public TagNode GetChildNode(String tag)
            {
                TagNode child = null;
                if (_tagNodes.TryGetValue(tag, out child))
                {
                    return child;
                }
                return (null);
            }
        }

        /// <summary>
        /// Handlers receive their own TagHandler plus the part of the tag after the matched
        /// segment.
        /// </summary>
        internal delegate String GetStringTagDelegate(TagHandler handler, String tag);
        internal delegate NetworkEndPoint GetNetworkTagDelegate(TagHandler handler, String tag);

        internal class TagHandler : TagNode
        {
            private GetStringTagDelegate _stringCallback = null;
            private GetNetworkTagDelegate _networkCallback = null;

            public TagHandler(String tag, GetStringTagDelegate stringCallback, GetNetworkTagDelegate networkCallback)
                : base(tag)
            {
                _stringCallback = stringCallback;
                _networkCallback = networkCallback;
            }

            /// <summary>
            /// A handler built without a string callback answers null, not an error.
            /// </summary>
            public String GetString(String tag)
            {
                if (_stringCallback != null)
                {
                    return _stringCallback(this, tag);
                }
                return (null);
            }

            public NetworkEndPoint GetNetworkEndPoint(String tag)
            {
                if (_networkCallback != null)
                {
                    return _networkCallback(this, tag);
                }
                return (null);
            }
        }

        private TagTreeNode _rootNode = new TagTreeNode("Root");

        public TaxiConfigTagProvider()
            : base("TaxiConfigTagExpansionProvider", "Provides Tag-Expansion capabilities within the Taxi Config File")
        {
            _rootNode.AddChild(new TagHandler("DSN", DSNStringHandler, null));
        }

        /// <summary>
        /// Receives only the text after the matched segment, e.g. "Main" for tag "DSN.Main", and
        /// reads it through a new Config on each call.
        /// </summary>
        private String DSNStringHandler(TagHandler handler, String tag)
        {
            Config config = new Config();
            return (config.DSN(tag));
        }

        #region ITagExpansionProvider Members

        public String GetString(string tag)
        {
            String strRet = null;
            String remainingTag = tag;
            int index = remainingTag.IndexOf('.');
            // The tag must contain a '.', since IndexOf returns -1 otherwise and Substring(0, -1)
            // throws ArgumentOutOfRangeException.
            String tagFind = tag.Substring(0, index);
            // Each pass drops one segment, and every segment is looked up among the root's
            // children only. Example: "X.DSN.Main" misses on "X", then matches "DSN" and passes
            // "Main" to its handler. The loop ends with null when it reaches the final segment
            // (which has no '.') or a blank segment, so the last segment is never looked up
            // itself.
            while (tagFind.Trim().Length > 0)
            {
                // degrade the tag by the current level
                remainingTag = remainingTag.Substring(index + 1, remainingTag.Length - index - 1);

                TagNode child = _rootNode.GetChildNode(tagFind);
                if (child is TagHandler)
                {
                    strRet = ((TagHandler)child).GetString(remainingTag);
                    break;
                }

                index = remainingTag.IndexOf('.');
                tagFind = index < 0 ? "" : remainingTag.Substring(0, index);
            }
            return (strRet);
        }

        public NetworkEndPoint GetNetworkEndPoint(string tag)
        {
            NetworkEndPoint networkEndpoint = null;
            String remainingTag = tag;
            int index = remainingTag.IndexOf('.');
            String tagFind = tag.Substring(0, index);
            while (tagFind.Trim().Length > 0)
            {
                // degrade the tag to the remaining sections
                remainingTag = remainingTag.Substring(index + 1, remainingTag.Length - index - 1);
                TagNode child = _rootNode.GetChildNode(tagFind);
                if (child is TagHandler)
                {
                    // For the DSN handler this is null because it was registered without an
                    // endpoint callback.
                    networkEndpoint = ((TagHandler)child).GetNetworkEndPoint(remainingTag);
                    break;
                }

                index = remainingTag.IndexOf('.');
                tagFind = index < 0 ? "" : remainingTag.Substring(0, index);
            }

            return (networkEndpoint);
        }
        #endregion
    }
}
