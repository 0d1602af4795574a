/*
 * Shows an XmlDocument in a RichTextBox as coloured, indented markup. Setting Xml, XmlText,
 * IndentCharacter or Indenting, or calling LoadXml, stores the new state and then calls Render.
 * Render clears the box and sends each top-level node to a helper by its node type. RenderElement
 * recurses into child nodes, adding one indent level per nesting. Every helper writes by setting
 * SelectionColor or SelectionFont and then SelectedText, so each piece goes in at the caret in the
 * format set just before it, and the order of these assignments decides the output.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace XmlView
{
	public class XmlView : System.Windows.Forms.RichTextBox
	{
		/// <summary>
		/// The document being shown; when it is null, Render leaves the box empty.
		/// </summary>
		private XmlDocument _xml				= null;
		/// <summary>
		/// One tab, as _indentFormatting and _characters say, until the IndentCharacter or Indenting
		/// setter rebuilds it from them.
		/// </summary>
		private string		_indentText			= "\t";
		private IndentFormatting _indentFormatting = IndentFormatting.Tab;
		/// <summary>
		/// How many indent characters make one level; SetIndenting joins this with
		/// _indentFormatting to rebuild _indentText.
		/// </summary>
		private int			_characters			= 1;

		public enum IndentFormatting
		{
			Tab,
			Space
		}

		/// <summary>
		/// Only used so that Dispose can release it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region NotInDesignerNeeded

		//this section should not be part of the Forms Designer generated code.

		public XmlView()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Clean up any resources being used.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Control Generated Code

		/// <summary>
		/// This method is required for Windows.Forms Designer support.
		/// It is generated using the code generation in the Forms Designer
		/// and should not be manually modified.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#endregion

		#region Public Properties

		[
		Browsable(false)
		]
		public XmlDocument Xml
		{
			get
			{
				return _xml;
			}
			set
			{
				_xml = value;
				// Re-renders on every assignment, so assigning null clears the box.
				Render();
			}
		}

		[
		Category("Data"),
		Description("The text of the XML document to be rendered.")
		]
		public string XmlText
		{
			get
			{
				if (_xml == null)
				{
					return string.Empty;
				}
				else
				{
					return _xml.OuterXml;
				}
			}
			set
			{
				// Only an exactly empty string clears the view. Otherwise _xml is replaced before
				// parsing, so if LoadXml throws, the field keeps a fresh empty document and Render
				// is not reached.
				if (value == string.Empty)
				{
					_xml = null;
				}
				else
				{
					_xml = new XmlDocument();
					_xml.LoadXml(value);
				}

				Render();
			}
		}

		#endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds _indentText from scratch: Space with 4 gives four spaces, Tab with 2 gives two
        /// tabs, and zero or a negative count gives an empty string.
        /// </summary>
        private void SetIndenting() 
        {
            _indentText = string.Empty;
            for (int i = 0; i < _characters; i++)
            {
                _indentText += _indentFormatting == IndentFormatting.Tab ? "\t" : " ";
            }
        }

        [
        Category("Formatting"),
        Description("The character to use when indenting child nodes.")
        ]
        public IndentFormatting IndentCharacter 
        { 
            get 
            {
                return _indentFormatting;
            }
            set
            {
                // The field is assigned before SetIndenting because SetIndenting reads both indent
                // fields.
                _indentFormatting = value;
                SetIndenting();
                Render();
            } 
        }

        [
        Category("Formatting"),
        Description("The number of characters to use when indenting child nodes.")
        ]
        public int Indenting 
        {
            get 
            {
                return _characters;
            }
            set
            {
                // No range check; the value goes straight into SetIndenting's loop bound.
                _characters = value;
                SetIndenting();
                Render();
            }
            
        }

        /// <summary>
		/// loads new xml from a filename.
		/// </summary>
		/// <param name="filename">name of the file to load the XML from</param>
		public void LoadXml(string filename)
		{
			// As with XmlText, _xml is replaced before Load runs, so a failed load leaves an empty
			// document and skips Render.
			_xml = new XmlDocument();
			_xml.Load(filename);
			Render();
		}

		/// <summary>
		/// loads new xml from a stream
		/// </summary>
		/// <param name="stream">stream to load XML from</param>
		public void LoadXml(System.IO.Stream stream)
		{
			_xml = new XmlDocument();
			_xml.Load(stream);
			Render();
		}

		#endregion

		#region Border Render Routines

		private void RenderXmlDeclaration(XmlNode node)
		{
			this.SelectionColor = Color.Blue;
			// The declaration node's Value holds only its contents, so the <?xml and ?> marks are
			// written around it here.
			this.SelectedText = string.Format("<?xml {0} ?>\n", node.Value);
		}

		private void RenderXmlDocumentType(XmlNode node)
		{
			this.SelectionColor = Color.Blue;
			this.SelectedText = string.Format("{0}\n", node.OuterXml);
		}

		private void RenderCData(XmlNode node, int level)
		{
			for(int i = 0;i<level;i++)
			{
				this.SelectedText = _indentText;
			}
			this.SelectionColor = Color.Blue;
			this.SelectedText = "<![CDATA[\n";
			
			// The font family is captured before switching, so the body can be shown in Courier
			// New and the control's own family restored afterwards.
			FontFamily oldFamily = this.Font.FontFamily;

			this.SelectionFont = new Font("Courier New",this.Font.Size);
			this.SelectionColor = Color.Black;
			this.SelectedText = string.Format("{0}\n", node.Value);
			// The closing ]]> is indented to the same level as the opening mark.
			for(int i = 0;i<level;i++)
			{
				this.SelectedText = _indentText;
			}
			this.SelectionFont = new Font(oldFamily,this.Font.Size);
			this.SelectionColor = Color.Blue;
			this.SelectedText = "]]>\n";
		}

		private void RenderProcessingInstruction(XmlNode node, int level)
		{
			for(int i = 0;i<level;i++)
			{
				this.SelectedText = _indentText;
			}
			this.SelectionColor = Color.Blue;
			this.SelectedText = string.Format("<?{0} {1} ?>\n", node.Name, node.Value);
		}

		private void RenderText(XmlNode node, bool singleLine, int level)
		{
			if (!singleLine)
			{
				for(int i = 0;i<level;i++)
				{
					this.SelectedText = _indentText;
				}
			}
			this.SelectionColor = Color.Black;
			// Bold is built from the current selection font so the family and size carry over, and
			// it is reset to Regular after the value.
			this.SelectionFont = new Font(this.SelectionFont.FontFamily, this.SelectionFont.Size, FontStyle.Bold);
			this.SelectedText = node.Value;
			this.SelectionFont = new Font(this.SelectionFont.FontFamily, this.SelectionFont.Size, FontStyle.Regular);
			// In single-line mode the text sits between the start and end tags, so it gets neither
			// an indent nor a newline.
			if (!singleLine) this.SelectedText = "\n";
		}

		private void RenderComment(XmlNode node, int level)
		{
			for(int i = 0;i<level;i++)
			{
				this.SelectedText = _indentText;
			}
			this.SelectionColor = Color.Blue;
			this.SelectedText = "<!--";

			// Same font swap as RenderCData: the comment body is shown in gray Courier New, then
			// the control's family is restored.
			FontFamily oldFamily = this.Font.FontFamily;

			this.SelectionFont = new Font("Courier New",this.Font.Size);
			this.SelectionColor = Color.Gray;
			this.SelectedText = node.Value;
			this.SelectionFont = new Font(oldFamily,this.Font.Size);
			this.SelectionColor = Color.Blue;
			this.SelectedText = "-->\n";
		}

		private void RenderElement(XmlNode node, int level)
		{
			// if the next node is a text node, then the text and the start and end tags should
			// all go on one line
			bool singleLine = node.ChildNodes.Count == 1 && node.ChildNodes[0].NodeType == XmlNodeType.Text;

			// indent based upon the level given
			for(int i = 0;i<level;i++)
			{
				this.SelectedText = _indentText;
			}

			// Render the element's name
			this.SelectionColor = Color.Blue;
			this.SelectedText = "<";
			this.SelectionColor = Color.Firebrick;
			this.SelectedText = node.Name;

			if (node.Attributes.Count > 0)
			{
				// go through the attributes    
				bool		namespaceDeclared = false;
				// This first pass only records whether any attribute is named xmlns, ignoring
				// case. Red is used only when one is present. For example, an element carrying
				// just xmlns:a gets the ordinary Firebrick and Black colours.
				foreach(XmlAttribute att in node.Attributes)
				{
					if (att.Name.ToLower() == "xmlns")
					{
						namespaceDeclared = true;
						break;
					}
				}
				foreach(XmlAttribute att in node.Attributes)
				{
					// When a plain xmlns exists, any name containing a colon counts as a
					// namespace, for example xmlns:x or x:id.
					bool isNamespace = (att.Name.ToLower() == "xmlns" || (att.Name.IndexOf(":") >= 0)) && namespaceDeclared;
					// check if this is a namespace declaration, create in red if it is.
					if (isNamespace)
					{
						this.SelectionColor = Color.Red;
					}
					else
					{
						this.SelectionColor = Color.Firebrick;
					}
					this.SelectedText = string.Format(" {0}", att.Name);
					// output the attribute name and VALUE in separate colors
					
					this.SelectionColor = Color.Blue;
					// Values are always written inside single quotes, whatever quoting the source
					// used.
					this.SelectedText = "=\'";
					if (isNamespace) 
					{
						this.SelectionColor = Color.Red;
					}
					else
					{
						this.SelectionColor = Color.Black;
					}
					this.SelectionFont = new Font(this.SelectionFont.FontFamily, this.SelectionFont.Size, FontStyle.Bold);
					this.SelectedText = att.Value;
					this.SelectionFont = new Font(this.SelectionFont.FontFamily, this.SelectionFont.Size, FontStyle.Regular);
					this.SelectionColor = Color.Blue;
					this.SelectedText = "\'";            
				}
			}

			this.SelectionColor = Color.Blue;
			// A childless element is written self-closing. The newline is skipped at level 0, so a
			// root element adds no trailing newline.
			if (!node.HasChildNodes)
			{
				this.SelectedText = " />";  
				if (level != 0) this.SelectedText = "\n";      
			}
			else
			{
				this.SelectedText = ">";                       
				// With a single text child, no newline is written, so the text and the end tag
				// follow on the same line.
				if (!singleLine) this.SelectedText = "\n"; 
			}


			// go through the child nodes of this element 
			foreach(XmlNode childNode in node.ChildNodes)
			{
				switch(childNode.NodeType)
				{
					case XmlNodeType.Element:
						RenderElement(childNode, level+1); 
						break;
					case XmlNodeType.Text:
						// Count == 1 here matches singleLine above, because this branch runs only
						// for text children.
						RenderText(childNode, node.ChildNodes.Count == 1, level+1);
						break;
					case XmlNodeType.Comment:
						RenderComment(childNode, level+1);
						break;
					case XmlNodeType.CDATA:
						RenderCData(childNode, level+1);
						break;
					case XmlNodeType.ProcessingInstruction:
						RenderProcessingInstruction(childNode, level+1);
						break;
					default:
						// Node types with no helper are shown in green as their type name and
						// value on their own line.
						this.SelectionColor = Color.Green;
						this.SelectedText = string.Format("{0}: {1}\n", childNode.NodeType, childNode.Value);
						break;
				}
			}


			// output the tail of the element
			if (node.HasChildNodes)
			{
				// The end tag is indented only when the children were placed on their own lines.
				if (!singleLine) 
				{
					for(int i = 0;i<level;i++)
					{
						this.SelectedText = _indentText;
					}
				}
				this.SelectionColor = Color.Blue;
				this.SelectedText = "</";
				this.SelectionColor = Color.Firebrick;
				this.SelectedText = node.Name;
				this.SelectionColor = Color.Blue;
				this.SelectedText = ">";
				if (level != 0) this.SelectedText = "\n";    
			}
		}

		/// <summary>
		/// Performs the rendering of the xml to the RichTextBox
		/// </summary>
		public void Render()
		{
			// Clearing also puts the caret at the start, so the SelectedText writes below build
			// the text from the beginning.
			this.Clear();


			if (_xml == null) return;


			// Only the document's direct children are handled here; elements reach nested content
			// through RenderElement's recursion, which starts at level 0.
			foreach (XmlNode node in _xml.ChildNodes)
			{
				switch(node.NodeType)
				{
					case XmlNodeType.XmlDeclaration:
						RenderXmlDeclaration(node);
						break;
					case XmlNodeType.DocumentType:
						RenderXmlDocumentType(node);
						break;
					case XmlNodeType.Element:
						RenderElement(node, 0);
						break;
					case XmlNodeType.Comment:
						RenderComment(node, 0);
						break;
					case XmlNodeType.ProcessingInstruction:
						RenderProcessingInstruction(node, 0);
						break;
					default:
						this.SelectionColor = Color.Green;
						this.SelectedText = string.Format("{0}: {1}\n", node.NodeType, node.Value);
						break;
				}
			}
		}

		#endregion
	}
}
