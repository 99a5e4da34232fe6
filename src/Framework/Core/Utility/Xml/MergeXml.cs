using System;
using System.Xml;

namespace QUAREVIA.Framework.Core.Utility.Xml
	{
	/// <summary>	Class implements merging of two XML parts. </summary>
	/// <remarks>
	/// The end user create two parts of the XML file, the first (primary, base)
	/// <code>
	/// 	<Root>
	/// 		<Param name="A"/>
	/// 		<Param name="B"/>
	/// 		<Param name="D"/>
	/// 	</Root>
	/// </code>
	/// and the second (secondary, overloading ) 
	/// <code>
	/// 	<Root>
	/// 		<Param name="A"/>
	/// 		<Param name="B">
	/// 			<Option value="1"/>
	/// 		</Param>
	/// 		<Param name="C"/>
	/// 	</Root>
	/// </code>
	/// 
	/// If node under Root element from the second part has the same name as some node from the first part, the node from the first part will
	/// replaced by the node from the second part. And if Root element from the second part contain new node, it will be added
	/// to the Root element from the first part. This class implements all of described scenario and produce the next destination
	/// node.
	/// <code>
	/// 	<Root>
	/// 		<Param name="A"/>
	/// 		<Param name="B">
	/// 			<Option value="1"/>
	/// 		</Param>
	/// 		<Param name="C"/>
	/// 		<Param name="D"/>
	/// 	</Root>
	/// </code>
	/// </remarks>
	public class MergeXml
		{
		private const string NAME_ATTRIBUTE = "name";

		private MergeXml()
			{
			}

		public static void OverloadChilds(XmlNode rootOfBase, XmlNode rootOfOver)
			{
			XmlNode commentToImport = null;

			foreach (XmlNode childOfOver in rootOfOver.SelectNodes("*"))
				{
				commentToImport = childOfOver.PreviousSibling;

				XmlNode importedChild = null;
				foreach (XmlNode childOfBase in rootOfBase.SelectNodes("*"))
					{
					var commentOfBase = childOfBase.PreviousSibling;

					if (childOfBase.Name == childOfOver.Name)
						{
						var name1Atribute = ((XmlElement)childOfBase).GetAttribute(NAME_ATTRIBUTE);
						var name2Atribute = ((XmlElement)childOfOver).GetAttribute(NAME_ATTRIBUTE);
						if (name1Atribute != null && name2Atribute != null && name1Atribute == name2Atribute)
							{
							if (isComment(commentToImport) && isComment(commentOfBase))
								{
								importedChild = rootOfBase.OwnerDocument.ImportNode(commentToImport, deep: true);
								rootOfBase.ReplaceChild(importedChild, commentOfBase);
								}
							importedChild = rootOfBase.OwnerDocument.ImportNode(childOfOver, deep: true);
							rootOfBase.ReplaceChild(importedChild, childOfBase);
							break;
							}
						}
					}

				if (importedChild == null)
					{
					addNode(rootOfBase, childOfOver, isComment(commentToImport) ? commentToImport : null);
					}
				}
			}

		/// @brief	<summary>	Determines whether the specified node is comment. </summary>
		/// 			
		/// @param	<param name="node">	Describes the node to use. </param>
		/// @returns
		/// 	<c>true</c> if the specified node is comment; otherwise, <c>false</c>.
		/// 	
		private static bool isComment(XmlNode node)
			{
			return node != null && node.NodeType == XmlNodeType.Comment;
			}

		private static void addNode(XmlNode root, XmlNode nodeToAdd, XmlNode commentToAdd)
			{
			XmlNode addNode = root.OwnerDocument.ImportNode(nodeToAdd, deep: true);
			string stringToAdd = ((XmlElement)nodeToAdd).GetAttribute(NAME_ATTRIBUTE);

			XmlNode child = root.FirstChild;
			for (; child != null; child = child.NextSibling)
				{
				if (child is XmlElement)
					{
					string childName = ((XmlElement)child).GetAttribute(NAME_ATTRIBUTE);
					if (stringToAdd.CompareTo(childName) < 0)
						{
						root.InsertBefore(addNode, child);
						break;
						}
					}
				}

			if (child == null)
				{
				root.AppendChild(addNode);
				}

			if (commentToAdd != null)
				{
				root.InsertBefore(root.OwnerDocument.ImportNode(commentToAdd, deep: true), addNode);
				}
			}
		}

	public abstract class NameValueBaseClass
		{
		/// @fn	public string Name();
		public abstract string Name();
		protected NameValueBaseClass()
			{
			}
		/// @fn	public string Value();
		public abstract string Value();
		}
	}
