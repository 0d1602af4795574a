/*
 * Wraps the CRM 2006 SOAP web services so a client can read metadata, run fetch queries, read
 * views, create letter activities and change the phone call form. The constructor points one
 * CrmService and one MetadataService proxy at the given server with either explicit or default
 * Windows credentials. entities() downloads the full metadata and stores it in g_md;
 * f_IsEntityCustomizable, ListRelationShips and entityattributes only search that stored copy, so
 * entities() has to run first on the same instance. The fetch, view, letter and form methods go
 * straight to CrmService and report SOAP failures as returned text or message boxes instead of
 * throwing them.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Net; 
using System.Web;
using System.Web.Services.Protocols; 
using ComToMSCRM.CrmServices;
using SharedObjects;
using DalroRo.WebMetaData;

namespace DalroRo 
{
	/// <summary>
	/// Every method on an instance shares the two service proxies built by the constructor and the
	/// metadata held in g_md.
	/// </summary>
	public class crm_access
	{
		/// <summary>
		/// Orders entity items by Displayname using culture-sensitive String.Compare; entities()
		/// uses it to sort its result, and every element must be an entity or the cast throws
		/// InvalidCastException.
		/// </summary>
		public class StringComparerClass : IComparer 
		{ 
			public int Compare(Object x, Object y) 
			{ 
				return String.Compare(((entity)x).Displayname, ((entity)y).Displayname);
			} 
		} 
		
		/// <summary>
		/// Orders relation items by Name; ListRelationShips sorts its result with it, so every
		/// element must be a relation.
		/// </summary>
		public class RelComparerClass : IComparer 
		{ 
			public int Compare(Object x, Object y) 
			{ 
				return String.Compare(((relation)x).Name, ((relation)y).Name);
			} 
		} 
		
		/// <summary>
		/// Each entry holds four parts split on '-': entity name, display name, pseudo attribute
		/// name, and an attribute to skip, e.g. "Quote-Quote Product-quotedetail-quoteid" splits
		/// into Quote, Quote Product, quotedetail and quoteid; no part may itself contain '-'.
		/// </summary>
		string[] ls_extra = { "Quote-Quote Product-quotedetail-quoteid", "SalesOrder-Order Product-salesorderdetail-salesorderid", "Invoice-Invoice Product-invoicedetail-invoiceid" };
		/// <summary>
		/// Filled by entities() with the full metadata and read by the lookup methods;
		/// entityattributes also adds pseudo attributes to entity objects inside it.
		/// </summary>
		private Metadata g_md = new Metadata();
		/// <summary>
		/// Holds the last fetch XML built by f_FetchXML_with_links, even when that fetch failed.
		/// </summary>
		public string is_fetch = "";
		private string IstrMSCRMServer =  "";
		
		/// <summary>
		/// Both proxies get their URL and credentials in the constructor, before any other method
		/// can call them.
		/// </summary>
		protected CrmService Iservice = new CrmService();
		protected MetadataService IMservice = new MetadataService();
		
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------

		public crm_access(string strMSCRMServer,string user, string pass, string domain)
		{
			// Only the server name (host, optionally with port) is taken; scheme and the 2006
			// service paths are fixed below.
			IstrMSCRMServer = strMSCRMServer;
			//set  Service URL
			Iservice.Url =  "http://" + IstrMSCRMServer + "/mscrmservices/2006/crmservice.asmx";
			// An empty user name switches to the process's default Windows credentials; a null
			// user throws NullReferenceException here.
			if (user.Length >0)
            {
				Iservice.Credentials = new NetworkCredential(user, pass, domain);
			}
			else
			{
				Iservice.Credentials = System.Net.CredentialCache.DefaultCredentials;
			}
			// The metadata service gets the same credential choice as the CRM service.
			IMservice.Url = "http://" + IstrMSCRMServer + "/mscrmservices/2006/metadataservice.asmx";
			if (user.Length >0)
            {
				IMservice.Credentials = new NetworkCredential(user, pass, domain);
			}
			else
			{
				IMservice.Credentials = System.Net.CredentialCache.DefaultCredentials;
			}
		}

		public string test()
		{
			return "TEST";
		
		}

		/// <summary>
		/// Exports the phone call customization, makes sure the onload event of the form marked
		/// "main" begins with a marker block of script, then imports and publishes the change.
		/// Returns "" on success or the SOAP error message; other exceptions are not caught.
		/// </summary>
		public string f_change_onload()
		{
			try
            {
				ExportXmlRequest reqExport = new ExportXmlRequest();
				// Restricts the export to the phonecall entity so only its customization XML comes
				// back.
				reqExport.ParameterXml = @"<importexportxml>
											<entities>
												<entity>phonecall</entity>
											</entities>
											<nodes/>
										</importexportxml>";
				
				ExportXmlResponse respExport = (ExportXmlResponse)Iservice.Execute(reqExport);
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(respExport.ExportXml);
				XmlNodeList formneu = doc.GetElementsByTagName("forms");
				bool isonload = false;
				bool isscript = false;
				// The block starts with the CDATA opener and has no closing "]]>", so it can
				// replace an existing opener and so sit in front of the existing script. When run,
				// it checks whether the page query string holds outgoing=false, calls
				// directioncode_onchange and sets the directioncode field to false.
				string osnew = "<![CDATA[/*BELMETIX.COM Do not change this lines!*/\n" +
								"if (window.location.search.match(/outgoing=false/))\n" +
								"{\n" +
								"    directioncode_onchange();\n" +
								"    crmForm.all.directioncode.DataValue = false;\n" +
								"}/*BELMETIX.COM End*/";
				// Closing sequence appended when the block is written on its own, so the CDATA
				// section is complete.
				string cde = "]]>";
				
				
				
				
				
				// Walks forms, then each child, then each grandchild; a grandchild is taken as the
				// main form when any of its attributes has the value "main", whatever the
				// attribute's name.
				foreach (XmlNode node0 in formneu)
				{				
					foreach (XmlNode node1 in node0.ChildNodes)
					{
						foreach (XmlNode node2 in node1.ChildNodes)
						{
							foreach(XmlAttribute node3 in node2.Attributes)
							{
								string txt = node3.Value;
								if (txt == "main")
								{
									// Remembers the form's events element so a new onload event
									// can be added to it later when none exists.
									XmlNode ev = null;
									foreach(XmlNode eventsnode in node2.ChildNodes)
									{
										if (eventsnode.Name == "events")
										{
											ev = eventsnode;
											foreach(XmlNode eventnode in eventsnode.ChildNodes)
											{	
												foreach(XmlAttribute eventattr in eventnode.Attributes)
												{
													string attrvalue = eventattr.Value;
													string attrname = eventattr.Name;
													// Only an event whose name attribute is onload gets
													// its script checked and changed.
													if (attrname == "name" && attrvalue == "onload" )
													{
														isonload=true;
														foreach(XmlNode scriptnode in eventnode.ChildNodes)
														{
															if (scriptnode.Name=="script")
															{
																string s1=scriptnode.InnerXml;	
																string srch = "/*BELMETIX.COM Do not change this lines!*/";
																string srch2 = "<![CDATA[";
																// The marker comment shows the block is already in
																// place, so nothing is changed and isscript stops
																// the import and publish below; the break leaves
																// only the script loop.
																if (s1.IndexOf(srch)>=0)
																{
																	isscript = true;
																	break;
																}
																// Replace acts on every CDATA opener in the script
																// text; for one opener, "<![CDATA[x();" becomes the
																// marker block followed by "x();".
																if (s1.IndexOf(srch2)>=0)
																{
																	s1 = s1.Replace("<![CDATA[", osnew);
																	scriptnode.InnerXml=s1;
																}
																else
                                                                { 
																	// Without a CDATA section the script content is
																	// replaced by the block and its closing sequence.
																	scriptnode.InnerXml=osnew+cde;
																}
															}
														}
														
                                                    }
											
													// Sets every attribute named active on each event of
													// the form to true, not only on the onload event.
													if (attrname == "active")
													{
														eventattr.Value="true";
													}
				
												}
											}
										}
									}
									
									// No onload event was found in this form, so one is built with
									// name, application and active attributes, the block as script
									// and an empty dependencies element.
									if (isonload==false)
									{
										// Forms without an events element get one created and
										// appended first.
										if (ev == null)
										{
											ev = doc.CreateElement("events");
											node2.AppendChild(ev);
										}
										
										XmlElement newevent = doc.CreateElement("event");
										XmlNode newattr = doc.CreateNode(XmlNodeType.Attribute,"name","");
										newattr.Value = "onload";
										newevent.Attributes.SetNamedItem(newattr);
										newattr = doc.CreateNode(XmlNodeType.Attribute,"application","");
										newattr.Value = "false";
										newevent.Attributes.SetNamedItem(newattr);
										newattr = doc.CreateNode(XmlNodeType.Attribute,"active","");
										newattr.Value = "true";
										newevent.Attributes.SetNamedItem(newattr);
										
										XmlElement scriptelem = doc.CreateElement("script");
										scriptelem.InnerXml=osnew+cde;
										XmlElement dependencieselem = doc.CreateElement("dependencies");
										
										newevent.AppendChild(scriptelem);
										newevent.AppendChild(dependencieselem);
										ev.AppendChild(newevent);
										
									}
									

								}
								
							}
						}
					}
					// Once an onload event has been found or created, the remaining forms elements
					// are not scanned.
					if (isonload)
					{
						break;
					}
				}
					
						   
						   
						
				// The whole modified document is imported back only when the marker was not
				// already present, which keeps repeat calls from writing the block twice.
				if (isscript==false)
				{
					ImportXmlRequest reqImport = new ImportXmlRequest();
					reqImport.CustomizationXml = doc.OuterXml;
					reqImport.ParameterXml = @"<importexportxml>
											<entities>
												<entity>phonecall</entity>
											</entities>
											<nodes/>
										</importexportxml>";
					ImportXmlResponse respImport = (ImportXmlResponse)Iservice.Execute(reqImport);


					// Imported customizations take effect only after publishing, so the same
					// phonecall entity is published right after the import.
					PublishXmlRequest reqPub = new PublishXmlRequest();
					reqPub.ParameterXml = @"<importexportxml>
											<entities>
										<entity>phonecall</entity>
											</entities>
											<nodes/>
										</importexportxml>";
					PublishXmlResponse respPub = (PublishXmlResponse)Iservice.Execute(reqPub);
				}
			}
			catch(SoapException ex)
			{
				// Only SOAP faults are turned into a returned message; an empty return means the
				// work was done or there was nothing to change.
				return ex.Message;
			}
			return "";
			
		}
		
		
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		public bool f_IsEntityCustomizable(string a_entity){
		// Searches g_md for the first entity with exactly this case-sensitive name and returns its
		// IsCustomizable flag; an unknown name gives false.
		foreach(EntityMetadata entity in g_md.Entities)
		{
				if(entity.Name == a_entity)
				{
					
					if (entity.IsCustomizable)
					{
						return true;
					}
					
					else
                    {
						return false;
                    }
				
				}
				

			}
			return false;
		}
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------

		public ArrayList ListRelationShips(string a_entity, bool ab_referencesTo)
		{
			// Builds relation items for one entity from g_md: every ReferencesTo relation tagged
			// "TO" and every ReferencesFrom relation whose referencing entity is customizable
			// tagged "FROM". An unknown entity name gives an empty list.
			ArrayList relations = new ArrayList();
			foreach(EntityMetadata entity in g_md.Entities)
			{
				if(entity.Name == a_entity)
				{

					// GetUpperBound(0) is -1 for an empty array, so an entity without relations
					// adds nothing.
					for (int i=0;i<=entity.ReferencesTo.GetUpperBound(0);i++)
                    {
						RelationshipMetadata rel = entity.ReferencesTo[i];
						relation r = new relation();
						r.Name = rel.Name;
						r.ReferencingAttribute = rel.ReferencingAttribute;
						r.ReferencingEntity = rel.ReferencingEntity;
						r.ReferencedAttribute = rel.ReferencedAttribute;
						r.ReferencedEntity = rel.ReferencedEntity;
						r.Type = "TO";
						relations.Add(r);
					}
					
						for (int i=0;i<=entity.ReferencesFrom.GetUpperBound(0);i++)
                    {
						RelationshipMetadata rel = entity.ReferencesFrom[i];
						// Each check scans g_md again, so this loop costs the number of relations
						// times the number of entities.
						if (f_IsEntityCustomizable(rel.ReferencingEntity))
                        { 
							relation r = new relation();
							r.Name = rel.Name;
							r.ReferencingAttribute = rel.ReferencingAttribute;
							r.ReferencingEntity = rel.ReferencingEntity;
							r.ReferencedAttribute = rel.ReferencedAttribute;
							r.ReferencedEntity = rel.ReferencedEntity;
							r.Type = "FROM";
							relations.Add(r);
						}
						
					}
					
					
					
					// Only the first entity with the matching name is used.
					break;
				}
			}
			
				
					
			
			
			// The combined TO and FROM items are sorted together by relation name, so the two
			// kinds can interleave.
			IComparer myComparer = new RelComparerClass();
			relations.Sort( myComparer );
			
			return relations;
		}
		


		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		
		public string f_CreateLetterActivity(string as_subject, string as_description, string RegardingGUID, 
			string RegardingType, string as_location, bool boolCloseActivity, string strfilename, bool ab_outgoing)
		{
			// Creates a letter regarding one record, owned by and sent from or to the calling
			// user, optionally completed right away. Returns the new letter id as text, or "" when
			// creation fails with a SOAP fault.
			string f_createletter = "";
			
			try
			{
				// If WhoAmI fails this holds "ERROR: " plus a message, and the Guid constructor
				// below throws FormatException, which this method does not catch.
				string userguid = getuserid();
				letter letter = new letter();
				letter.subject = as_subject;
				letter.description = as_description;
				letter.regardingobjectid = new Lookup();
				// RegardingGUID must be a parseable GUID and RegardingType the logical name of its
				// entity; the same pair is used for the recipient or sender party.
				letter.regardingobjectid.Value = new Guid(RegardingGUID);
				letter.regardingobjectid.type = RegardingType;
				
				letter.ownerid = new Owner();
				letter.ownerid.Value = new Guid(userguid);
				letter.directioncode = new CrmBoolean();
				letter.directioncode.Value = ab_outgoing;
				
				letter.ownerid.type = EntityName.systemuser.ToString();

                activityparty fromparty = new activityparty();
				fromparty.partyid = new Lookup();
				fromparty.partyid.type = EntityName.systemuser.ToString();
				fromparty.partyid.Value = new Guid(userguid);


				//activityparty for the regarding for
				activityparty toparty = new activityparty();
				toparty.partyid = new Lookup();
				toparty.partyid.type = RegardingType;
				toparty.partyid.Value = new Guid(RegardingGUID);
				// Outgoing letters go from the current user to the regarding record; incoming ones
				// reverse the two parties.
				if (ab_outgoing)
				{
					letter.from = new activityparty[] { fromparty };
					letter.to = new activityparty[] { toparty };
					
				}
				else
				{
					letter.to = new activityparty[] { fromparty };
					letter.from = new activityparty[] { toparty };
					
				}

				// choose to close a letter or not
				
				if (boolCloseActivity)
				{
					letter.actualend = new CrmDateTime();
					// DateTime.Today has a zero time part, so the actual end is always the start
					// of the current day, written as text with a literal T before 00:00:00.
					letter.actualend.Value = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss");	
					
				}
				
				Guid letterid = Iservice.Create(letter);
				// The id is stored before closing, so a SOAP failure while closing still returns
				// the created letter's id.
				f_createletter = letterid.ToString();
		


				// Closing needs a separate SetStateLetter call after Create, since state is not
				// set by creating the record.
				if (boolCloseActivity)
				{
				SetStateLetterRequest setlsr = new SetStateLetterRequest();
				setlsr.LetterState = LetterState.Completed;  
				// The status reason comes from the ClosedLetterStatusReason value under a
				// machine-wide registry key opened read-only; 3 is used when the key or value is
				// missing, and a non-numeric value makes Convert.ToInt32 throw.
				using (RegistryKey crm = Registry.LocalMachine.OpenSubKey("Software\\ALVORIA EDV-Systeme\\CRMMailMerge",false))
					setlsr.LetterStatus = Convert.ToInt32(crm == null ? "3" : crm.GetValue("ClosedLetterStatusReason","3"));
				setlsr.EntityId = letterid;
				SetStateLetterResponse setletterresponse = (SetStateLetterResponse)Iservice.Execute(setlsr);
				}
      
			}

			catch (SoapException ex)
			{			
			// SOAP faults are only shown in a message box; the method then returns whatever id was
			// recorded, or "".
			MessageBox.Show("SOAPEX ACCOUNT:"
					+ ex.Source + "\r\n"
					+ ex.InnerException + "\r\n"
					+ ex.Detail + "\r\n"
					+ ex.Code + "\r\n"
					+ ex.Message);
				}
			
			
			

			return f_createletter;
		}


		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------

		public string getuserid()
		{
		
			// Executes WhoAmI once, since repeat is cleared on entry and never set again. Returns
			// the caller's user GUID as text or "ERROR: " with the exception message, so callers
			// must check the text before parsing it.
			WhoAmIResponse response = null;
			bool repeat = true;
			while (repeat)
			{
				repeat = false;
				if (response == null)
				{
					try
					{
						// Create the request object.
						WhoAmIRequest request = new WhoAmIRequest();
						// Execute the request.
						response = (WhoAmIResponse)Iservice.Execute(request);
						
					}
					catch (Exception ex)
					{
						return "ERROR: "+ex.Message;
					}
				}
			}
			return response.UserId.ToString();
		}
	
		public ArrayList entities(bool lb_showall)
		{
            // With cache false the method always asks the metadata service; the file branch is
            // taken only when this flag is true.
            bool cache=false;
			string filename = "metadata_full.xml";
			XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Metadata));
			Metadata md = new Metadata();
			
			Assembly myAssembly;
			myAssembly = Assembly.GetExecutingAssembly();
			string pfad=myAssembly.Location;
			// Drops the last 11 characters of the assembly path, which leaves the folder with its
			// trailing separator only when the file name is exactly 11 characters, e.g.
			// "C:\app\abcdefg.dll" gives "C:\app\".
			pfad = pfad.Substring(0,pfad.Length-11);

			

			if (cache)
			{
				try
				{
					
					XmlTextReader reader = new XmlTextReader(pfad+filename);
					
                    md = serializer.Deserialize(reader) as Metadata;
					reader.Close();
				}
				catch(Exception ex)
				{
					MessageBox.Show("entities - tstamp: Could not load Metadata: "+pfad+filename);
					MessageBox.Show("entities - Load error: "+ex.Message);
					// A missing or unreadable cache file is reported in two message boxes and then
					// replaced by a live metadata download.
					md = IMservice.RetrieveMetadata(MetadataFlags.All);
				}
			}
			else
			{
				md = IMservice.RetrieveMetadata(MetadataFlags.All);
			}

			
			
			
			ArrayList list = new ArrayList();
			foreach(EntityMetadata entity in md.Entities)
			{
				// Without lb_showall only customizable entities are listed; with it every entity
				// is.
				if(entity.IsCustomizable || lb_showall)
				{
					entity ent = new entity();
					ent.Name = entity.Name;
					ent.Displayname = entity.DisplayName;
					ent.IsCustomEntity = entity.IsCustomEntity.ToString();
					ent.IsCustomizable = entity.IsCustomizable.ToString();
					ent.PrimaryField = entity.PrimaryField;
					ent.PrimaryKey = entity.PrimaryKey;
					ent.ReportViewName = entity.ReportViewName;
					ent.DisplayCollectionName = entity.DisplayCollectionName;
					// Flags and the type code are turned into text because the entity item stores
					// every field as a string.
					ent.ObjectTypeCode = entity.ObjectTypeCode.ToString();	
					list.Add(ent);
					
				}
			}	

			IComparer StringComparerClass = new StringComparerClass();
			list.Sort( StringComparerClass );

			// g_md gets the full metadata whatever lb_showall was, so the later lookups see every
			// entity, not only the listed ones.
			g_md = md;
			return list;
		}
		
		public ArrayList savedquery()
		{
			
				// Queries saved views with returnedtypecode 2, isdefault 1 and querytype 2, all
				// three required, and returns each view's name and layout XML.
				ColumnSet cols = new ColumnSet();				
				cols.Attributes = new string[] { "name","layoutxml"};
				ConditionExpression condition1 = new ConditionExpression();
				condition1.AttributeName = "returnedtypecode";
				condition1.Operator = ConditionOperator.Equal;
				condition1.Values = new string[] {"2"};

				
				ConditionExpression condition3 = new ConditionExpression();
				condition3.AttributeName = "isdefault";
				condition3.Operator = ConditionOperator.Equal;
				condition3.Values = new string[] {"1"};

				
				ConditionExpression condition4 = new ConditionExpression();
				condition4.AttributeName = "querytype";
				condition4.Operator = ConditionOperator.Equal;
				condition4.Values = new string[] {"2"};

				FilterExpression filter = new FilterExpression();
				filter.FilterOperator = LogicalOperator.And;
				filter.Conditions = new ConditionExpression[]{condition1,condition3,condition4};
				
				QueryExpression query = new QueryExpression();
				query.EntityName = EntityName.savedquery.ToString();
				query.ColumnSet = cols;
				query.Criteria = filter;

				
				// Each returned record is cast to savedquery, which holds because the query names
				// that entity.
				BusinessEntityCollection  businesseqs = Iservice.RetrieveMultiple(query);
				// go through the found businesseqs
				ArrayList list = new ArrayList();
				foreach(BusinessEntity be in businesseqs.BusinessEntities)
				{
					
					savedquery customView = (savedquery)be;
					savedquery_list fq = new savedquery_list();
					fq.LayoutXML = customView.layoutxml;
					fq.Name = customView.name;
						list.Add(fq);
			
				}			
				return list;
		}

		public ArrayList userquery()
		{
			// Queries user-owned views with querytype 0 for the account entity and returns name,
			// fetch XML, layout XML and returned type code for each.
			ColumnSet cols = new ColumnSet();
			
			cols.Attributes = new string[] { "name","fetchxml", "layoutxml", "returnedtypecode" };
			ConditionExpression condition1 = new ConditionExpression();
			condition1.AttributeName = "querytype";
			condition1.Operator = ConditionOperator.Equal;
			condition1.Values = new string[] {"0"};

			ConditionExpression condition2 = new ConditionExpression();
			condition2.AttributeName = "returnedtypecode";
			condition2.Operator = ConditionOperator.Equal;
			condition2.Values = new string[] {"account"};

			FilterExpression filter = new FilterExpression();
			filter.FilterOperator = LogicalOperator.And;
			filter.Conditions = new ConditionExpression[]{condition1,condition2};
			
			QueryExpression query = new QueryExpression();
			query.EntityName = EntityName.userquery.ToString();
			query.ColumnSet = cols;
			query.Criteria = filter;

			BusinessEntityCollection  businesseqs = Iservice.RetrieveMultiple(query);
			// go through the found businesseqs
			ArrayList list = new ArrayList();
			foreach(BusinessEntity be in businesseqs.BusinessEntities)
			{
				
				userquery customView = (userquery)be;
				userquery_list uq = new userquery_list();
				uq.FetchXML = customView.fetchxml;
				uq.LayoutXML = customView.layoutxml;
				uq.Name = customView.name;
				uq.returnedtypecode = customView.returnedtypecode;
				list.Add(uq);
			}			
			return list;
		}
		protected string f_getAttributes(string as_xmlcolumns)
		{
			// Reads the columns XML into a DataSet and emits one attribute element per row of the
			// first table, using that row's first column. Rows with first column name and
			// telephone1 give "<attribute name='name'/><attribute name='telephone1'/>"; XML with
			// no table throws.
			string as_attrib = "";
			DataSet xmlColumnsDS = new DataSet();
			StringReader sr = new StringReader(as_xmlcolumns);
			xmlColumnsDS.ReadXml(sr);

			for (int i = 0; i < xmlColumnsDS.Tables[0].Rows.Count; i++) 
			{
				// Column names are inserted without escaping, so a quote in a name ends the
				// attribute value early.
				as_attrib = as_attrib + "<attribute name='" +xmlColumnsDS.Tables[0].Rows[i][0].ToString() +"'/>";
			}
			return as_attrib;
		}

		public string f_fetchxml_direct(string as_fetchxml)
		{
			// Runs a fetch page by page and returns the result XML, the SOAP fault detail, or the
			// exception message, all as one string the caller must tell apart.
			string fetchResult="";
			string fetchXML="";
			fetchXML = as_fetchxml;
			
			int i;
			int pos3_res;
			try
			{
				int loops = 0;
				pos3_res =0;
				string s="";
				string filteredResult="";
				int morefetch;
				do
				{					
					// Takes the text up to the first '>' after index 0, which is the opening fetch
					// tag, so only its attributes are searched for page.
					s=fetchXML.Substring(0,fetchXML.IndexOf('>',1));
					// check if page attribute is already set
					i=s.IndexOf("page");
					if (i > 0)
                    {
						// After "page" (4 characters) plus one, the next apostrophe opens the
						// value; for "page='3'" that is at i+5, for "page = '3'" at i+7, and the
						// text between the two apostrophes becomes loops.
						int pos = fetchXML.IndexOf("'",i+5);
						int pos2 = fetchXML.IndexOf("'",pos+1);
						fetchXML =fetchXML.Substring(0,pos+1)+loops.ToString()+fetchXML.Substring(pos2);		
					}
					else
					{
						int pos = fetchXML.IndexOf('>',1);
						// Inserts " page = 'n'" before the tag's '>', and on the next pass the
						// branch above finds it and rewrites its value.
						fetchXML =fetchXML.Substring(0,pos)+" page = '"+loops.ToString()+"'"+fetchXML.Substring(pos);
					}
					filteredResult = Iservice.Fetch(fetchXML);
					// "morerecords='" is 13 characters long, so this reads the single character of
					// its value, e.g. "1" when more pages follow.
					string morecheck = filteredResult.Substring(filteredResult.IndexOf("morerecords='")+13,1);
					morefetch = 0;
					
					try
					{
						// A non-numeric flag throws here; the catch below keeps only the current
						// page and morefetch stays 0, which ends the loop.
						morefetch = Convert.ToInt16(morecheck);
						// With loops 0 and 1 the accumulated result is replaced by the latest
						// page; from loops 2 on, this page's records are spliced in just before
						// the accumulated closing resultset tag.
						if (loops>1)
						{
							filteredResult = filteredResult.Replace("</resultset>","");
							filteredResult = filteredResult.Substring(filteredResult.IndexOf("<result>"));
							pos3_res = fetchResult.IndexOf("</resultset>");
							fetchResult=fetchResult.Insert(pos3_res,filteredResult);
							
						}
						else
						{
							fetchResult=filteredResult;
						}
					}
					catch(Exception)
					{
						fetchResult=filteredResult;						
					}
					
					loops=loops+1;
	
					
				}while (morefetch>0);
				
			}
			catch(SoapException ex)
			{
				// SOAP faults return the fault detail XML; any other exception, e.g. a fetch with
				// no '>', returns its message.
				return ex.Detail.InnerXml;
			}
			catch(Exception ex)
			{
				return ex.Message;
			}

			return fetchResult;
		}
		
		public string f_FetchXML(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname,  bool ab_searchname)
		{
			// Builds a fetch for one entity with the columns from f_getAttributes and an optional
			// filter, runs it and returns the result XML, or "" after a message box on a SOAP
			// fault.
			string fetchXML;
			string fetchResult="";
			fetchXML = "<fetch mapping='logical'>";
			fetchXML = fetchXML + "\t<entity name='"+as_entity+"'>";
			fetchXML = fetchXML + "\t\t"+f_getAttributes(as_columnsXML);
			
			// The filter element is written only for a name search or a non-empty extra condition,
			// and ab_and picks and or or for all its conditions.
			if (ab_searchname ||as_additionalcondition.Length>0 ) 
			{ 
				if (ab_and)
				{
					fetchXML=fetchXML+"\t\t<filter type='and'>";
				}
				else
				{
					fetchXML=fetchXML+"\t\t<filter type='or'>";
				}

				if (ab_searchname)
				{
					// Only the search text is escaped, and the trailing % makes it a starts-with
					// match: "A&B" becomes value='A&amp;B%'; the attribute name and extra
					// condition go in as given.
					fetchXML=fetchXML+"\t\t\t<condition attribute='"+as_searchname+"' operator='like' value='"+ System.Security.SecurityElement.Escape(as_name) + "%'/>" + as_additionalcondition;
				}
				else
				{
					fetchXML=fetchXML+as_additionalcondition;
				}

				fetchXML=fetchXML+"\t\t</filter>";
			}
			fetchXML = fetchXML+ "\t</entity>";
			fetchXML = fetchXML + "</fetch>";
			try
			{
				fetchResult= Iservice.Fetch(fetchXML);
			}
			catch(SoapException ex)
			{
				MessageBox.Show(ex.Detail.InnerXml);
			} 

			return fetchResult;
		}

		public string f_FetchXML_with_links(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname,  bool ab_searchname, string as_additionallinks)
		{
			// Same as f_FetchXML, but link-entity XML can be placed after the attributes and
			// before the filter, and the built fetch is kept in is_fetch.
			string fetchXML;
			string fetchResult="";
			fetchXML = "<fetch mapping='logical'>";
			fetchXML = fetchXML + "\t<entity name='"+as_entity+"'>";
			fetchXML = fetchXML + "\t\t"+f_getAttributes(as_columnsXML);
			
			if (as_additionallinks.Length>0)
			{
				fetchXML=fetchXML+as_additionallinks;
			}
			if (ab_searchname ||as_additionalcondition.Length>0 ) 
			{ 
				if (ab_and)
				{
					fetchXML=fetchXML+"\t\t<filter type='and'>";
				}
				else
				{
					fetchXML=fetchXML+"\t\t<filter type='or'>";
				}

				if (ab_searchname)
				{
					fetchXML=fetchXML+"\t\t\t<condition attribute='"+as_searchname+"' operator='like' value='"+ System.Security.SecurityElement.Escape(as_name) + "%'/>" + as_additionalcondition;
				}
				else
				{
					fetchXML=fetchXML+as_additionalcondition;
				}

				fetchXML=fetchXML+"\t\t</filter>";
			}
			fetchXML = fetchXML+ "\t</entity>";
			fetchXML = fetchXML + "</fetch>";
			// Stored before executing, so is_fetch also holds fetches that fail.
			is_fetch = fetchXML;
			try
			{
				fetchResult= Iservice.Fetch(fetchXML);
			}
			catch(SoapException ex)
			{
				MessageBox.Show(ex.Detail.InnerXml);
			} 

			return fetchResult;
		}


		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		//------------------------------------------------------------------------------------------------
		
		public ArrayList entityattributes(string a_entity)
		{
			// Lists one entity's attributes from g_md with picklist options, and for lookup,
			// customer and owner attributes nests the related entities' attributes, going one
			// level deeper for entities listed in ls_extra and for customerid pointing to contact
			// or account. Pseudo lookup attributes are added to the shared metadata, so they
			// persist across calls, which is why each is added only when not yet present.
			bool is_extra=false;
			ArrayList list_ea = new ArrayList();
			EntityMetadata found_md = new EntityMetadata();
			bool isEntity=false;
			foreach(EntityMetadata entity in g_md.Entities)
			{
				if(entity.Name == a_entity.ToString())
				{
					// found_md refers to the object held in g_md, so the attribute arrays swapped
					// in below change g_md itself.
					found_md = entity;
					break;
				}
			}
			
			// When no entry matches, attrib keeps the parts of the last entry examined, and later
			// comparisons against attrib[2] still use those.
			string[] attrib = { "" };
			for (int k=0;k<ls_extra.Length;k++)
            {
				string teststr =ls_extra[k];
				attrib=teststr.Split('-');
				// The entity name is compared case-insensitively, so "quote" matches "Quote".
				if (attrib[0].ToLower().ToString() == a_entity.ToLower())
				{
					is_extra = true;
					break;
				}
			}
			if (is_extra)
            { 
				// found stays true while no attribute with the pseudo name exists, and only then
				// is one appended.
				bool found = true; 
				int sa = found_md.Attributes.Length;
				for(int i = 0; i < sa; i++)
				{
					if(found_md.Attributes[i].Name == attrib[2].ToString())
					{
						found = false;
						break;
					}
				}
				
				if (found)
				{
					// Arrays cannot grow, so a copy one longer is made with the new Lookup
					// attribute in the last slot.
					AttributeMetadata[] newlist = new AttributeMetadata[sa + 1];
					found_md.Attributes.CopyTo(newlist,0);
					AttributeMetadata att = new AttributeMetadata();
					att.Name = attrib[2].ToString();
					att.DisplayName = attrib[1].ToString();
					att.Type = AttributeType .Lookup ;
					newlist[sa] = att;
					found_md.Attributes = newlist;
				}		    
            }

			// Every entity gets a pseudo "systemuser" lookup with display name "USER", recognized
			// later by both name and display name.
			bool found1 = true; 
			int s1a = found_md.Attributes.Length;
			for(int i = 0; i < s1a; i++)
			{
				if(found_md.Attributes[i].Name == "systemuser" && found_md.Attributes[i].DisplayName =="USER")
				{
					found1 = false;
					break;
				}
			}
			
			if (found1)
			{
				AttributeMetadata[] newlist = new AttributeMetadata[s1a + 1];
				found_md.Attributes.CopyTo(newlist,0);
				AttributeMetadata att = new AttributeMetadata();
				att.Name = "systemuser";
				att.DisplayName = "USER";
				att.Type = AttributeType .Lookup ;
				newlist[s1a] = att;
				found_md.Attributes = newlist;
			}
			// Every entity also gets a pseudo "contact" lookup with display name "OTHER CONTACT",
			// checked the same way.
			bool found2 = true; 
			int s2a = found_md.Attributes.Length;
			for(int i = 0; i < s2a; i++)
			{
				if(found_md.Attributes[i].Name == "contact" && found_md.Attributes[i].DisplayName =="OTHER CONTACT")
				{
					found2 = false;
					break;
				}
			}
			
			if (found2)
			{
				AttributeMetadata[] newlist = new AttributeMetadata[s2a + 1];
				found_md.Attributes.CopyTo(newlist,0);
				AttributeMetadata att = new AttributeMetadata();
				att.Name = "contact";
				att.DisplayName = "OTHER CONTACT";
				att.Type = AttributeType .Lookup ;
				newlist[s2a] = att;
				found_md.Attributes = newlist;
			}

			for(int i = 0; i < found_md.Attributes.Length; i++)
			{
				AttributeMetadata attributeMetadata = found_md.Attributes[i];
				entityattributes ent2 = new entityattributes();
				ent2.Name = attributeMetadata.Name;
				
				ent2.DisplayName = attributeMetadata.DisplayName;
				// Description and DefaultValue are copied only when present, leaving the item's
				// own defaults otherwise.
				if (attributeMetadata.Description != null)
					{
					ent2.Description = attributeMetadata.Description;
				}
				ent2.Type = attributeMetadata.Type.ToString();
				ent2.IsCustomField = attributeMetadata.IsCustomField.ToString();
				ent2.RequiredLevel = attributeMetadata.RequiredLevel.ToString();
				
				

				ent2.ValidForCreate = attributeMetadata.ValidForCreate.ToString();
				ent2.ValidForRead = attributeMetadata.ValidForRead.ToString();
				ent2.ValidForUpdate = attributeMetadata.ValidForUpdate.ToString();
				ent2.EntityName = found_md.Name;
				if (attributeMetadata.DefaultValue != null)
                { 
				ent2.DefaultValue = attributeMetadata.DefaultValue.ToString();
                }
				// GetType equality matches only the exact runtime type, so each option list is
				// read by exactly one of these three branches.
				if(attributeMetadata.GetType() == typeof(PicklistAttributeMetadata)) 
				{
					PicklistAttributeMetadata tdmetadata = (PicklistAttributeMetadata)attributeMetadata;
					for(int j = 0; j < tdmetadata.Options.Length; j++)
					{
						picklist p1 = new picklist();
						p1.Description = tdmetadata.Options[j].Description.ToString();
						p1.OptionValue = tdmetadata.Options[j].OptionValue.ToString(); 
						
						ent2.l_picklist.Add(p1);
					}
				}

				// State options also carry their default status, and status options below carry
				// their state.
				if(attributeMetadata.GetType() == typeof(StateAttributeMetadata)) 
				{
					StateAttributeMetadata tdmetadata = (StateAttributeMetadata)attributeMetadata;
					for(int j = 0; j < tdmetadata.Options.Length; j++)
					{
						picklist p1 = new picklist();
						p1.Description = tdmetadata.Options[j].Description.ToString();
						p1.OptionValue = tdmetadata.Options[j].OptionValue.ToString();
						p1.DefaultStatus = tdmetadata.Options[j].DefaultStatus.ToString();
						ent2.l_picklist.Add(p1);
					}
				}

				if(attributeMetadata.GetType() == typeof(StatusAttributeMetadata)) 
				{
					StatusAttributeMetadata tdmetadata = (StatusAttributeMetadata)attributeMetadata;
					for(int j = 0; j < tdmetadata.Options.Length; j++)
					{
						picklist p1 = new picklist();
						p1.Description = tdmetadata.Options[j].Description.ToString();
						p1.OptionValue = tdmetadata.Options[j].OptionValue.ToString();
						p1.State = tdmetadata.Options[j].State.ToString();
						ent2.l_picklist.Add(p1);
					}
					
				}

				// Relation lookup is done only for lookup, customer and owner types, compared as
				// lowercase enum names.
				if ((attributeMetadata.Type.ToString().ToLower() == "lookup") || (attributeMetadata.Type.ToString().ToLower() == "customer") || (attributeMetadata.Type.ToString().ToLower() == "owner"))
				{
					// Related names fill fixed 100-slot arrays, so more than 100 matches would
					// throw IndexOutOfRangeException.
					string[] EntityRelatedName = new string[100];
					string[] EntityRelatedReferenceName = new string[100];
					// Later matching rules overwrite slot 0, so for an attribute hitting several
					// rules the last one decides its name.
					string[] CheckEntityRelated = new string[3];
					int relationshipcount = 0;
					bool check=false;
					if (attributeMetadata.Type.ToString().ToLower()=="owner")
                    {
						CheckEntityRelated[0]="owninguser";
						check = true;
						
					}
					if (attributeMetadata.Name.ToLower() == "parentcustomerid")
                    {
						CheckEntityRelated[0] = "accountid";
						CheckEntityRelated[1] = "contactid";
						check = true;
					}
					
					if (attributeMetadata.Name.ToLower() == attrib[2])
					{
						CheckEntityRelated[0] = attrib[2];
						check = true;
					}
					
					if (attributeMetadata.Name.ToLower() == "systemuser" && attributeMetadata.DisplayName.ToLower() == "user")
					{
						CheckEntityRelated[0] = "systemuser";
						check = true;
					}
					if (attributeMetadata.Name.ToLower() == "contact" && attributeMetadata.DisplayName.ToLower() == "other contact")
					{
						CheckEntityRelated[0] = "contact";
						check = true;
					}

					if (check)
                    {
						relationshipcount = 0;
						// GetUpperBound(0) of a 3-slot array is 2, so only slots 0 and 1 are
						// checked; parentcustomerid uses both for accountid and contactid.
						for (int k=0;k < CheckEntityRelated.GetUpperBound(0);k++)
                        {
							if (CheckEntityRelated!=null)
                            { 
							for (int l=0;l<=found_md.ReferencesFrom.GetUpperBound(0);l++)
                            {
								RelationshipMetadata RM = found_md.ReferencesFrom[l];
								// Each match stores the referenced entity and overwrites the
								// item's referenced and referencing attribute, so the last match
								// wins.
								if (RM.ReferencingAttribute.ToString().ToLower() == CheckEntityRelated[k])
								{
									EntityRelatedName[relationshipcount] = RM.ReferencedEntity.ToString();
									EntityRelatedReferenceName[relationshipcount] = RM.ReferencedAttribute.ToString();
									ent2.ReferencedAttribute = RM.ReferencedAttribute.ToString();
									ent2.ReferencingAttribute = RM.ReferencingAttribute.ToString();
									relationshipcount = relationshipcount+1;
								}
								// Pseudo attributes have no real relation, so their own name is
								// written as the related entity and the count raised to at least
								// 1; this runs inside the relation loop, so it happens only when
								// the entity has at least one ReferencesFrom relation.
								if (CheckEntityRelated[k] == attrib[2].ToString())
								{
									//no entity with relation: fix
									EntityRelatedName[relationshipcount] = CheckEntityRelated[k];
									if (relationshipcount == 0) 
									{  
									relationshipcount = relationshipcount+1;
									}
								}
								if (CheckEntityRelated[k] == "systemuser")
								{
									//no entity with relation: fix
									EntityRelatedName[relationshipcount] = CheckEntityRelated[k];
									if (relationshipcount == 0) 
									{  
									relationshipcount = relationshipcount+1;
									}
								}
								if (CheckEntityRelated[k] == "contact")
								{
									//no entity with relation: fix
									EntityRelatedName[relationshipcount] = CheckEntityRelated[k];
									if (relationshipcount == 0) 
									{  
									relationshipcount = relationshipcount+1;
									}
								}
							}
						}
						}
                    }
					else
                    {
					relationshipcount = 0;
					// For other lookups the relation is the one whose referencing attribute equals
					// the attribute name exactly, case-sensitive.
					for(int k = 0; k <= found_md.ReferencesFrom.GetUpperBound(0); k++)
					{
						RelationshipMetadata md = found_md.ReferencesFrom[k];
						if (md.ReferencingAttribute.ToString() == attributeMetadata.Name.ToString())
						{
							EntityRelatedName[relationshipcount] = md.ReferencedEntity.ToString();
							EntityRelatedReferenceName[relationshipcount] = md.ReferencedAttribute.ToString();
							ent2.ReferencedAttribute = md.ReferencedAttribute.ToString();
							ent2.ReferencingAttribute = md.ReferencingAttribute.ToString();
							relationshipcount = relationshipcount+1;
						}
					    
					}
                    }
					// An attribute with no related entity skips the rest of this iteration, so it
					// is not added to the result list at all.
					if(EntityRelatedName[0] == null)
                    { 
					continue;
                    }

					
					for (int p=0;p<relationshipcount;p++)
                    {
						EntityMetadata Parent_md = new EntityMetadata();
						bool found_Parent=false;
						// Related names not found in g_md are skipped without an entry.
						foreach(EntityMetadata entity in g_md.Entities)
						{
							if(entity.Name == EntityRelatedName[p].ToString())
							{
								Parent_md = entity;
								found_Parent=true;
								break;
							}
						}
				
						if (found_Parent)
						{
							entity entityrelation = new entity();
							entityrelation.Name = Parent_md.Name;
							entityrelation.Displayname = Parent_md.DisplayName;
							isEntity=false;
							// A customerid attribute pointing to contact or account is opened one
							// level further below, like the ls_extra entities.
							if (entityrelation.Name.ToLower() == "contact" || entityrelation.Name.ToLower() == "account")
							{ 
								if (attributeMetadata.Name.ToLower() == "customerid")
								{
									isEntity=true;
								}
							}
							for(int j = 0; j < Parent_md.Attributes.Length; j++)
							{
								AttributeMetadata attributeMetadata2 = Parent_md.Attributes[j];
								entityattributes entityattribute = new entityattributes();
								entityattribute.Name = attributeMetadata2.Name;
								entityattribute.DisplayName = attributeMetadata2.DisplayName;
								if (attributeMetadata2.Description != null)
								{
								entityattribute.Description = attributeMetadata2.Description;
								}
								entityattribute.Type = attributeMetadata2.Type.ToString();
								entityattribute.IsCustomField = attributeMetadata2.IsCustomField.ToString();
								entityattribute.RequiredLevel = attributeMetadata2.RequiredLevel.ToString();
							
							

								entityattribute.ValidForCreate = attributeMetadata2.ValidForCreate.ToString();
								entityattribute.ValidForRead = attributeMetadata2.ValidForRead.ToString();
								entityattribute.ValidForUpdate = attributeMetadata2.ValidForUpdate.ToString();
								entityattribute.EntityName = Parent_md.Name;
								if (attributeMetadata2.DefaultValue != null)
								{
									entityattribute.DefaultValue = attributeMetadata2.DefaultValue.ToString();
								}
								// Same element as attributeMetadata2, used only for the casts
								// below.
								AttributeMetadata aMetadata = Parent_md.Attributes[j];
								if(attributeMetadata2.GetType() == typeof(PicklistAttributeMetadata)) 
								{
									PicklistAttributeMetadata tdmetadata = (PicklistAttributeMetadata)aMetadata;
									for(int q = 0; q < tdmetadata.Options.Length; q++)
									{
										picklist p1 = new picklist();
										p1.Description = tdmetadata.Options[q].Description.ToString();
										p1.OptionValue = tdmetadata.Options[q].OptionValue.ToString();
									
										entityattribute.l_picklist.Add(p1);
									}
								}

								if(attributeMetadata2.GetType() == typeof(StateAttributeMetadata)) 
								{
									StateAttributeMetadata tdmetadata = (StateAttributeMetadata)aMetadata;
									for(int q = 0; q < tdmetadata.Options.Length; q++)
									{
										picklist p1 = new picklist();
										p1.Description = tdmetadata.Options[q].Description.ToString();
										p1.OptionValue = tdmetadata.Options[q].OptionValue.ToString();
										p1.DefaultStatus = tdmetadata.Options[q].DefaultStatus.ToString();
										entityattribute.l_picklist.Add(p1);
									}
								}

								if(attributeMetadata2.GetType() == typeof(StatusAttributeMetadata)) 
								{
									StatusAttributeMetadata tdmetadata = (StatusAttributeMetadata)aMetadata;
									for(int q = 0; q < tdmetadata.Options.Length; q++)
									{
										picklist p1 = new picklist();
										p1.Description = tdmetadata.Options[q].Description.ToString();
										p1.OptionValue = tdmetadata.Options[q].OptionValue.ToString();
										p1.State = tdmetadata.Options[q].State.ToString();
										entityattribute.l_picklist.Add(p1);
									}
								}

								// For an ls_extra entity the second level opens only inside the
								// related entity named by part 2, and skips the attribute named by
								// part 3, e.g. quoteid inside quotedetail.
								if ((is_extra && entityrelation.Name == attrib[2].ToString() && entityattribute.Name.ToLower() != attrib[3].ToLower()) || isEntity)
								{
									if ((attributeMetadata2.Type.ToString().ToLower() == "lookup") || (attributeMetadata2.Type.ToString().ToLower() == "customer") || (attributeMetadata2.Type.ToString().ToLower() == "owner"))
									{
										string[] EntityRelatedName2 = new string[100];
										string[] EntityRelatedReferenceName2 = new string[100];
										// At this level only owner types and parentcustomerid use
										// the name-based relation rules; all others match their
										// own name.
										string[] CheckEntityRelated2 = new string[3];
										int relationshipcount2 = 0;
										bool check2 = false;
										if (attributeMetadata2.Type.ToString().ToLower()=="owner")
										{
											CheckEntityRelated2[0]="owninguser";
											check2 = true;
										}
										if (attributeMetadata2.Name.ToLower() == "parentcustomerid")
										{
											CheckEntityRelated2[0] = "accountid";
											CheckEntityRelated2[1] = "contactid";
											check2 = true;
										}

										if (check2)
										{
											relationshipcount2 = 0;
											for (int k2=0;k2 < CheckEntityRelated2.GetUpperBound(0);k2++)
											{
												if (CheckEntityRelated2!=null)
												{
												for (int l2=0;l2<=Parent_md.ReferencesFrom.GetUpperBound(0);l2++)
												{
													RelationshipMetadata RM2 = Parent_md.ReferencesFrom[l2];
													if (RM2.ReferencingAttribute.ToString().ToLower() == CheckEntityRelated2[k2])
													{
														EntityRelatedName2[relationshipcount2] = RM2.ReferencedEntity.ToString();
														EntityRelatedReferenceName2[relationshipcount2] = RM2.ReferencedAttribute.ToString();
														entityattribute.ReferencedAttribute = RM2.ReferencedAttribute.ToString();
														entityattribute.ReferencingAttribute = RM2.ReferencingAttribute.ToString();
														relationshipcount2 = relationshipcount2+1;
													}
													if (CheckEntityRelated2[k2] == "quotedetail")
													{
														EntityRelatedName2[relationshipcount2] = CheckEntityRelated2[k2];
														if (relationshipcount2 == 0) 
														{  
														relationshipcount2 = relationshipcount2+1;
														}
													}
												}
												}
											}
										}
										else
										{
										relationshipcount2 = 0;
										for(int k2 = 0; k2 <= Parent_md.ReferencesFrom.GetUpperBound(0); k2++)
										{
											RelationshipMetadata md2 = Parent_md.ReferencesFrom[k2];
											if (md2.ReferencingAttribute.ToString() == attributeMetadata2.Name.ToString())
											{
												EntityRelatedName2[relationshipcount2] = md2.ReferencedEntity.ToString();
												EntityRelatedReferenceName2[relationshipcount2] = md2.ReferencedAttribute.ToString();
												entityattribute.ReferencedAttribute = md2.ReferencedAttribute.ToString();
												entityattribute.ReferencingAttribute = md2.ReferencingAttribute.ToString();
												relationshipcount2 = relationshipcount2+1;
											}
										}
										}
										// Here continue skips to the next parent attribute, so a
										// lookup without a resolved relation is left out of the
										// related entity's attribute list.
										if(EntityRelatedName2[0] == null)
										{ 
										continue;
										}

										for (int c=0;c<relationshipcount2;c++)
										{
											EntityMetadata Child_md = new EntityMetadata();
											// Attributes of each related entity found are added
											// under the parent attribute, and nesting stops at
											// this third level.
											foreach(EntityMetadata entity2 in g_md.Entities)
											{
												if(entity2.Name == EntityRelatedName2[c].ToString())
												{
													Child_md = entity2;
													break;
												}
											}
											for(int m = 0; m < Child_md.Attributes.Length; m++)
											{
												AttributeMetadata attributeMetadata3 = Child_md.Attributes[m];
												entityattributes entityattribute2 = new entityattributes();
												entityattribute2.Name = attributeMetadata3.Name;
												entityattribute2.DisplayName = attributeMetadata3.DisplayName;
												if (attributeMetadata3.Description != null)
												{
												entityattribute2.Description = attributeMetadata3.Description;
												}
												entityattribute2.Type = attributeMetadata3.Type.ToString();
												entityattribute2.IsCustomField = attributeMetadata3.IsCustomField.ToString();
												entityattribute2.RequiredLevel = attributeMetadata3.RequiredLevel.ToString();

												entityattribute2.ValidForCreate = attributeMetadata3.ValidForCreate.ToString();
												entityattribute2.ValidForRead = attributeMetadata3.ValidForRead.ToString();
												entityattribute2.ValidForUpdate = attributeMetadata3.ValidForUpdate.ToString();
												entityattribute2.EntityName = Child_md.Name;
												if (attributeMetadata3.DefaultValue != null)
												{
													entityattribute2.DefaultValue = attributeMetadata3.DefaultValue.ToString();
												}
												AttributeMetadata aMetadata2 = Child_md.Attributes[m];
												if(attributeMetadata3.GetType() == typeof(PicklistAttributeMetadata)) 
												{
													PicklistAttributeMetadata tdmetadata2 = (PicklistAttributeMetadata)aMetadata2;
													for(int q2 = 0; q2 < tdmetadata2.Options.Length; q2++)
													{
														picklist p2 = new picklist();
														p2.Description = tdmetadata2.Options[q2].Description.ToString();
														p2.OptionValue = tdmetadata2.Options[q2].OptionValue.ToString();
														entityattribute2.l_picklist.Add(p2);
													}
												}

												if(attributeMetadata3.GetType() == typeof(StateAttributeMetadata)) 
												{
													StateAttributeMetadata tdmetadata2 = (StateAttributeMetadata)aMetadata2;
													for(int q2 = 0; q2 < tdmetadata2.Options.Length; q2++)
													{
														picklist p2 = new picklist();
														p2.Description = tdmetadata2.Options[q2].Description.ToString();
														p2.OptionValue = tdmetadata2.Options[q2].OptionValue.ToString();
														p2.DefaultStatus = tdmetadata2.Options[q2].DefaultStatus.ToString();
														entityattribute2.l_picklist.Add(p2);
													}
												}

												if(attributeMetadata3.GetType() == typeof(StatusAttributeMetadata)) 
												{
													StatusAttributeMetadata tdmetadata2 = (StatusAttributeMetadata)aMetadata2;
													for(int q2 = 0; q2 < tdmetadata2.Options.Length; q2++)
													{
														picklist p2 = new picklist();
														p2.Description = tdmetadata2.Options[q2].Description.ToString();
														p2.OptionValue = tdmetadata2.Options[q2].OptionValue.ToString();
														p2.State = tdmetadata2.Options[q2].State.ToString();
														entityattribute2.l_picklist.Add(p2);
													}
												}
												entityattribute.l_entityattributes.Add(entityattribute2);
											}
										}
									}
								}
								// Each parent attribute is added, with any nested child
								// attributes, to the related entity item.
								entityrelation.l_entityattributes.Add(entityattribute);
							}
							ent2.l_entity.Add(entityrelation);
						}
					}
				}
				
				// Only attributes that were not skipped by the continue statements reach the
				// returned list, one item per attribute in metadata order.
				list_ea.Add(ent2);
			}
				
			return list_ea;
		}
	}
}
