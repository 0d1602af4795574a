using System;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using Microsoft.Win32;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using System.Collections;
using ComToMSCRM;
using System.Text;
using ALVORIA.Controller;

namespace RemoteServer
{
	/// <summary>
	/// base class for all classes which can be reached via .NET remoting
	/// </summary>
	public class RemoteServer : MarshalByRefObject, IRemoteService.IRemoteService
	{
		/// <summary>
		/// Cached license result, filled by the first successful license query and shared by every
		/// client. A count of 0 means nothing is cached yet, so f_License_Count asks the server
		/// again.
		/// </summary>
		private static string licInformationBU = "";
		/// <summary>
		/// The -1 result goes along with an empty business unit and a count of 0.
		/// comm_OnLoginFailed restores this triple.
		/// </summary>
		private static int licInformationRes = -1;
		private static int licInformationCnt = 0;

		/// <summary>
		/// Set by the hosting code once start-up is finished. Remote clients read it through
		/// IsServerReady.
		/// </summary>
		private static bool serverReady = false;

		public delegate void connectionStateChange(bool isOffline);
		public static event connectionStateChange OnConnectionChange;

		public static bool ServerOffline
		{
			get
			{
				return serverIsOffline;
			}
			set
			{
				// Subscribers run before the new value is stored, so a handler that reads
				// ServerOffline still sees the previous state.
				if(OnConnectionChange != null)
				{
					OnConnectionChange(value);
				}

				serverIsOffline = value;
			}
		}

		/// <summary>
		/// Delegates for notification to starts and end of remote calls
		/// </summary>
		public delegate void startRemoteAccess();
		/// <summary>
		/// Backing fields for the custom event accessors below. They are invoked only through the
		/// Notify methods, which check for null first.
		/// </summary>
		private static startRemoteAccess iStartRemoteAccess;

		public delegate void endRemoteAccess(string methodName);
		private static endRemoteAccess iEndRemoteAccess;

		public static event startRemoteAccess StartRemoteAccessEvent
		{
			add
			{
				iStartRemoteAccess +=value;
			}
			remove
			{
				iStartRemoteAccess-=value;
			}
		}

		public static event endRemoteAccess EndRemoteAccessEvent
		{
			add
			{
				iEndRemoteAccess +=value;
			}
			remove
			{
				iEndRemoteAccess-=value;
			}
		}

		private static bool loginFailureNoticed = false;
		private static CommunicateToMSCRM3 commCrm = null;
		internal static ComToMSCRMOffLine.CommunicateToMSCRM3 commCrmOffLine = null;
		private static bool invalidServer = false;
		/// <summary>
		/// One named 4194304-byte (4 MiB) segment per server instance, opened with CreateNew. All
		/// list methods write their results here rather than returning them, so results larger than
		/// this cannot be passed.
		/// </summary>
		private Remoting.SharedMemory.Segment segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.CreateNew,4194304);
		private static bool serverIsOffline = false;


		/// <summary>
		/// property to access the communication to CRM
		/// even if the connection has changed
		/// </summary>
		private static CommunicateToMSCRM3 comm
		{
			get
			{
				// Offline mode always yields null. Online-only methods that use comm directly are
				// meant to be called only when the server is online.
				if(ServerOffline)
				{
					return null;
				}

				// Lazily created. After a failed construction the field stays null, so the next
				// access tries again.
				if(commCrm == null)
				{
					try
					{
						commCrm = new CommunicateToMSCRM3("80");
						// Handlers are attached to each client created here, also after a reset.
						commCrm.OnLoginChange+=new CommunicateToMSCRM3.LoginChanged(comm_OnLoginChange);
						commCrm.OnLoginFailed+=new CommunicateToMSCRM3.LoginChanged(comm_OnLoginFailed);
						commCrm.OnInvalidVersion+= new CommunicateToMSCRM3.VersionEvent(comm_OnInvalidVersion);
						commCrm.OnValidVersion+= new CommunicateToMSCRM3.VersionEvent(comm_OnValidVersion);
					}
					catch(ComToMSCRM.IncompatibleException ex)
					{
						// A version mismatch is shown and then rethrown, so the caller fails. Any
						// other construction error is shown only, and the getter returns null.
						MessageBox.Show("Incompatible Version detected!");
						throw ex;
					}
					catch(System.Exception ex2)
					{
						MessageBox.Show("CRM Server connection could not be established! "+ ex2.Message +"! Please check the ServerName in both HKLM and HKCU" + Environment.NewLine + "Most likely the servername contains invalid characters!");
					}
				}
				return commCrm;
			}

		}


		/// <summary>
		/// property to access the communication to CRM
		/// even if the connection has changed
		/// </summary>
		private static ComToMSCRMOffLine.CommunicateToMSCRM3 commOffline
		{
			get
			{

				// Unlike comm, this client is created whatever the offline flag says.
				if(commCrmOffLine == null)
				{
					try
					{
						commCrmOffLine = new ComToMSCRMOffLine.CommunicateToMSCRM3("80");
					}
					catch(ComToMSCRMOffLine.IncompatibleException ex)
					{
						MessageBox.Show("Incompatible Version detected!");
						throw ex;
					}
					catch(System.Exception ex2)
					{
						MessageBox.Show("CRM Server connection could not be established! "+ ex2.Message +"! Please check the ServerName in both HKLM and HKCU" + Environment.NewLine + "Most likely the servername contains invalid characters!");
					}
				}
				
				return commCrmOffLine;
			}
		}


		/// <summary>
		/// read the IP-Port from the registry
		/// </summary>
		/// <returns></returns>
		private static string TCPIPPort()
		{
			// The registry root comes from the embedded resources. A missing key or a missing
			// "tcpport" value falls back to port 9000.
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\" + RessourceController.GetString("registryroot") + @"\CRMMailMerge",false);			
			if(rk == null)
			{
				return "9000";
			}
			string strTCPPORT = (string)rk.GetValue("tcpport","9000");
			rk.Close();
			return strTCPPORT;
		}

		/// <summary>
		/// create a tcp server channel which only accepts requests from the local machine
		/// </summary>
		/// <param name="port">port to listen on</param>
		/// <returns></returns>
		private static TcpServerChannel CreateLocalChannel(int port)
		{
			IDictionary props = new Hashtable();
			props["port"] = port;
			// Only requests from the local machine are accepted, so the endpoint cannot be reached
			// from other hosts.
			props["rejectRemoteRequests"] = true;
			return new TcpServerChannel(props, null);
		}
 

		/// <summary>
		/// Register the server for .NET remoting
		/// </summary>
		public static void RegisterRemoteServer(bool isOffLine)
		{
			// The flag must be set before the parameterless overload runs, because that overload
			// skips the CRM login check when offline.
			ServerOffline = isOffLine;
			RegisterRemoteServer();
		}


		/// <summary>
		/// Register the server for .NET remoting
		/// </summary>
		public static void RegisterRemoteServer()
		{

			if(!ServerOffline)
			{
				// When online, a missing client or a failed login aborts start-up before any
				// channel is opened.
				if (comm == null || !comm.LoginCorrect)
				{
					throw new Exception("Can not connect to MS CRM Server");
				}
			}

			//create channel to remote access
			TcpServerChannel tcpChanel = CreateLocalChannel(Int32.Parse(TCPIPPort()));
			// Registering a second channel on the same port, or registering twice, fails. Call one
			// RegisterRemoteServer overload only once per process.
			ChannelServices.RegisterChannel(tcpChanel);
			// Singleton mode: every client call is served by one shared instance, so all clients
			// share the shared-memory segment.
			WellKnownServiceTypeEntry myUrl = new WellKnownServiceTypeEntry(typeof(RemoteServer), "RemoteServer", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(myUrl);
			// Runs in both online and offline mode, after the endpoint is published.
			ComToMSCRMOffLine.CrmDataProvider.OffLineConnection.GetSyncSQL();
		}

		/// <summary>
		/// Register the server for .NET remoting
		/// </summary>
		public static void RegisterRemoteServer(string inServerName, int inPort)
		{
			//create channel to remote access
			TcpServerChannel tcpChanel = CreateLocalChannel(inPort);
			ChannelServices.RegisterChannel(tcpChanel);
			WellKnownServiceTypeEntry myUrl = new WellKnownServiceTypeEntry(typeof(RemoteServer), inServerName, WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(myUrl);
		}


		/// <summary>
		/// Reset the Communication
		/// </summary>
		public static void ResetCommunication()
		{
			//Caching stuff
			commCrm=null;
			if (comm!=null)
				InitCaching();
		}

		/// <summary>
		/// indicates wether the creation is finished or not.
		/// </summary>
		public static bool ServerReady
		{
			get
			{
				return serverReady;
			}
			set
			{
				serverReady = value;
			}
		}




		/// <summary>
		/// indicates wether the creation is finished or not.
		/// </summary>
		public bool IsServerReady()
		{
			return ServerReady;
		}





		/// <summary>
		/// method to return the communication object. Needed for Caching stuff .....
		/// </summary>
		/// <returns></returns>
		public static CommunicateToMSCRM3 GetComm()
		{
			return comm;
		}






		/// <summary>
		/// get the current user in CRM
		/// </summary>
		/// <returns></returns>
		public string getuserid()
		{
			if (ServerOffline)
			{
				return commOffline.getuserid();
			}

			return comm.getuserid();
		}





		/// <summary>
		/// get the entity code of given entity
		/// </summary>
		/// <param name="as_entity">entity name to get the code for</param>
		/// <returns>entity code</returns>
		public int f_GetEntityNumber(string as_entity)
		{
			//what entity do I have
			return comm.f_GetEntityNumber(as_entity);
		}




		/// <summary>
		/// name of the ms crm server
		/// </summary>
		public string GetServerName()
		{
			if (ServerOffline)
			{
				return commOffline.ServerName;
			}

			return comm.ServerName;


		}
		/// <summary>
		/// name of the ms crm server
		/// </summary>
		public void SetServerName(string val)
		{
			comm.ServerName = val;
		}

		/// <summary>
		/// Get the additional Entity referenced by the word document
		/// </summary>
		/// <returns></returns>
		public string Getm2mExtraEntityfromDoc()
		{
			return comm.m2mExtraEntityfromDoc;
		}

		/// <summary>
		/// Set the additional Entity referenced by the word document
		/// </summary>
		/// <param name="val"></param>
		public void Setm2mExtraEntityfromDoc(string val)
		{
			comm.m2mExtraEntityfromDoc=val;
		}

		/// <summary>
		/// Get the additional Entity referenced by the word document
		/// </summary>
		/// <returns></returns>
		public string GetMoreContactsfromDoc()
		{
			return comm.MoreContactsfromDoc;
		}
		/// <summary>
		/// Set the additional Entity referenced by the word document
		/// </summary>
		/// <param name="val"></param>
		public void SetMoreContactsfromDoc(string val)
		{
			comm.MoreContactsfromDoc=val;
		}
		/// <summary>
		/// Get the additional Entity referenced by the word document
		/// </summary>
		/// <returns></returns>
		public string GetMoreContactsTablesfromDoc()
		{
			return comm.MoreContactsTablesfromDoc;
		}

		/// <summary>
		/// Set the additional Entity referenced by the word document
		/// </summary>
		/// <param name="val"></param>
		public void SetMoreContactsTablesfromDoc(string val)
		{
			comm.MoreContactsTablesfromDoc=val;
		}









		/// <summary>
		/// get all relationships of a given entity
		/// </summary>
		/// <param name="a_entity">the entity name</param>
		/// <returns>relationships of the given entity</returns>
		public ArrayList ListRelationShips(string a_entity, bool ab_referencesTo)
		{
			ArrayList al = comm.ListRelationShips(a_entity,ab_referencesTo);
			ArrayList alResult = new ArrayList();
			// Converts each relation to its struct form for the shared-memory segment. The return
			// value is always null, and the data is read from the segment.
			foreach(SharedObjects.relation rel in al)
			{
				alResult.Add(rel.ToStruct());
			}
			segment.SetData((SharedObjects.relationstruct[])alResult.ToArray(typeof(SharedObjects.relationstruct)));
			
			return null;
		}





		/// <summary>
		/// a list of all entities (visible und invisible) as a structure
		/// </summary>
		/// <returns>a list of all entities as a structure</returns>
		public ArrayList RealyAllEntities()
		{
			// Online only. The result goes to the shared-memory segment, and null is returned.
			ArrayList al = comm.RealyAllEntities();
			ArrayList alResult = new ArrayList();
			foreach(SharedObjects.entity en in al)
			{
				alResult.Add(en.ToStruct());
			}
			segment.SetData((SharedObjects.entitystruct[])alResult.ToArray(typeof(SharedObjects.entitystruct)));
			
			return null;
		}

		/// <summary>
		/// get a list of all entities
		/// </summary>
		/// <param name="lb_showall"> show all (visible) entities y/n</param>
		/// <returns>a list of all entities</returns>
		public ArrayList entities(bool lb_showall)
		{

			// The returned ArrayList is always null. Callers read the entity structs from the
			// shared-memory segment.
			ArrayList al = null;

			if (ServerOffline)
			{
				al = commOffline.entities(lb_showall);
			}
			else
			{
				al = comm.entities(lb_showall);
			}

			ArrayList alResult = new ArrayList();
			foreach(SharedObjects.entity en in al)
			{
				alResult.Add(en.ToStruct());
			}
			segment.SetData((SharedObjects.entitystruct[])alResult.ToArray(typeof(SharedObjects.entitystruct)));
			return null;
		}

		/// <summary>
		/// Get a list of all Entities withouth Documents and documents 
		/// </summary>
		/// <param name="lb_showall">should all fields be shown</param>
		/// <param name="lb_entitiesonly">should get the list </param>
		public ArrayList entities(bool lb_showall, bool lb_entitiesonly)
		{
			ArrayList al = null;

			if (ServerOffline)
			{
				al = commOffline.entities(lb_showall, lb_entitiesonly);
			}
			else
			{
				al = comm.entities(lb_showall, lb_entitiesonly);
			}

			ArrayList alResult = new ArrayList();
			foreach(SharedObjects.entity en in al)
			{
				alResult.Add(en.ToStruct());
			}
			segment.SetData((SharedObjects.entitystruct[])alResult.ToArray(typeof(SharedObjects.entitystruct)));
			
			return null;
		}
/// <summary>
		/// get a list of all Entityattributes
		/// </summary>
		/// <param name="a_entity"></param>
		public void entityattributes (string a_entity)
		{
			ArrayList al = null;
			// Uses the offline client when the server is offline, otherwise the online one. The
			// structs go to the shared-memory segment. The method returns nothing.
			if (ServerOffline)
			{
				al = commOffline.entityattributes(a_entity);
			}
			else
			{
				al = comm.entityattributes(a_entity);
			}
			
			ArrayList alResult = new ArrayList();
			foreach (SharedObjects.entityattributes ea in al)
			{
				alResult.Add(ea.ToStruct());
			}
			segment.SetData((SharedObjects.entityattributestruct[])alResult.ToArray(typeof(SharedObjects.entityattributestruct))); 
		}



		/// <summary>
		/// Online-only variant of entityattributes. It writes to the shared-memory segment and
		/// returns null.
		/// </summary>
		public SharedObjects.entityattributestruct[] Test(string a_entity)
		{
			ArrayList al = comm.entityattributes(a_entity);
			ArrayList alResult = new ArrayList();
			foreach(SharedObjects.entityattributes ea in al)
			{
				alResult.Add(ea.ToStruct());
			}
			segment.SetData((SharedObjects.entityattributestruct[])alResult.ToArray(typeof(SharedObjects.entityattributestruct)));
			
			return null;
		}

		
		/// <summary>
		/// get a list of all Saved Querys
		/// </summary>
		/// <param name="as_entity"></param>
		/// <param name="as_orgname"></param>
		/// <returns></returns>
		public ArrayList savedquery(string as_entity, string as_orgname)
		{
			// Online or offline source. The result goes to shared memory, and null is returned.
			ArrayList al = null;

			if (ServerOffline)
			{
				al = commOffline.savedquery(as_entity, as_orgname);
			}
			else
			{
				al = comm.savedquery(as_entity, as_orgname);
			}

			ArrayList alResult = new ArrayList();
			foreach(SharedObjects.savedquery_list se in al)
			{
				alResult.Add(se.ToStruct());
			}
			
			segment.SetData((SharedObjects.savequery_liststruct[])alResult.ToArray(typeof(SharedObjects.savequery_liststruct)));
		
		
			return null;
		 
		}
		


		/// <summary>
		/// get a list of all User quries
		/// </summary>
		/// <param name="as_entity"></param>
		/// <returns></returns>
		public ArrayList userquery(string as_entity)
		{
			ArrayList al = null;

			if (ServerOffline)
			{
				// User queries are not available offline. An empty list is used so that an empty
				// array is still written to the segment.
				al = new ArrayList();
			}
			else
			{
				al = comm.userquery(as_entity);
			}


			ArrayList alResult = new ArrayList();
			foreach(SharedObjects.userquery_list se in al)
			{
				alResult.Add(se.ToStruct());
			}
			
			segment.SetData((SharedObjects.userquery_liststruct[])alResult.ToArray(typeof(SharedObjects.userquery_liststruct)));
		
		
			return null;
		 
		}
		

		/// <summary>
		/// execute a fetchxml on the CRM Server
		/// </summary>
		/// <param name="as_fetchxml"></param>
		/// <returns></returns>
		public string f_fetchxml_direct(string as_fetchxml)
		{
			if (ServerOffline)
			{
				return commOffline.f_fetchxml_direct(as_fetchxml);
			}
			else
			{
				return comm.f_fetchxml_direct(as_fetchxml);
			}
		}

		/// <summary>
		/// get a SavedQuery from the CRM
		/// </summary>
		/// <param name="as_name"></param>
		/// <param name="as_columnsXML"></param>
		/// <param name="as_additionalcondition"></param>
		/// <param name="as_entity"></param>
		/// <param name="ab_and"></param>
		/// <param name="as_searchname"></param>
		/// <returns></returns>
		public string f_FetchXML(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname)
		{

			if (ServerOffline)
			{
				return commOffline.f_FetchXML(as_name, as_columnsXML, as_additionalcondition, as_entity, ab_and, as_searchname);
			}
			else
			{
				return comm.f_FetchXML(as_name, as_columnsXML, as_additionalcondition, as_entity, ab_and, as_searchname);
			}

		}


		/// <summary>
		/// get a SavedQuery from the CRM
		/// </summary>
		/// <param name="as_name"></param>
		/// <param name="as_columnsXML"></param>
		/// <param name="as_additionalcondition"></param>
		/// <param name="as_entity"></param>
		/// <param name="ab_and"></param>
		/// <param name="as_searchname"></param>
		/// <returns></returns>
		public string f_FetchXML_with_links(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname, bool ab_searchname, string as_additionallinks)
		{

			if (ServerOffline)
			{
				return commOffline.f_FetchXML_with_links(as_name, as_columnsXML, as_additionalcondition, as_entity, ab_and, as_searchname, ab_searchname, as_additionallinks);
			}
			else
			{
				return comm.f_FetchXML_with_links(as_name, as_columnsXML, as_additionalcondition, as_entity, ab_and, as_searchname, ab_searchname, as_additionallinks);
			}
			
		}

		/// <summary>
		/// get FetchXML for getting the  Salesperson record for current user
		/// </summary>
		/// <param name="as_columnsXML"></param>
		/// <returns></returns>
		public string f_Fetch_CurrentUser(string as_columnsXML)
		{	
			if (ServerOffline)
			{
				return commOffline.f_Fetch_CurrentUser(as_columnsXML);
			}
			else
			{
				return comm.f_Fetch_CurrentUser(as_columnsXML);
			}

		}

		/// <summary>
		/// update the campaign list... obsolete
		/// </summary>
		public void f_campaign_status()
		{
			comm.f_campaign_status();
		}


		/// <summary>
		/// get the number of licenses
		/// </summary>
		/// <param name="as_bu"></param>
		/// <param name="ai_anzahl"></param>
		/// <returns></returns>
		public int f_License_Count(ref string as_bu, ref int ai_anzahl)
		{
			// Only asks the server while nothing is cached. Later calls return the cached triple
			// without any round trip.
			if(licInformationCnt==0)
			{
				// When offline, nothing is fetched and the caller gets the empty triple (-1, "",
				// 0).
				if (!ServerOffline)
				{
					try
					{
						licInformationRes = comm.f_License_Count(ref licInformationBU,ref licInformationCnt);
					}
					catch
					{
						// One retry. If the second attempt also throws, the exception goes to the
						// caller.
						licInformationRes = comm.f_License_Count(ref licInformationBU,ref licInformationCnt);
					}
				}

				

			}

			// Both ref parameters are always overwritten, whether or not the server was asked.
			as_bu=licInformationBU;
			ai_anzahl=licInformationCnt;
			return licInformationRes;
		}

		/// <summary>
		/// Delete assigned activity.
		/// </summary>
		/// <param name="as_ActivityGuid">Guid of the activity to be deleted</param>
		/// <param name="as_EntityName">existing entity name of the activity</param>
		/// <returns></returns>
		public string f_DeleteActivity(string as_ActivityGuid, string as_EntityName)
		{
			return comm.f_DeleteActivity(as_ActivityGuid, as_EntityName);
		}

		/// <summary>
		///  creates an activity in MS CRM and assign the activity to the entityinstance specified in aRegardingType and strRegardingGUID
		/// </summary>
		/// <param name="subject">subject of the activity</param>
		/// <param name="description">description of the activity</param>
		/// <param name="aRegardingType">entity the activity is related to</param>
		/// <param name="strRegardingGUID">instance of aRegardingType the activity is related to</param>
		/// <param name="as_activitytype">type of the activity - fax, email, appointment, ...</param>
		/// <param name="as_location">location and filename of the file to be uploaded along with the activity</param>
		/// <param name="ab_CloseActivity">should be activity be closed? y/n</param>
		/// <param name="as_uploadfile">upload file? y/n</param>
		/// <returns></returns>
		public string f_CreateActivity(string subject,
			string description,
			string aRegardingType,
			string strRegardingGUID,
			string as_activitytype,
			string as_location,
			bool ab_CloseActivity,
			string as_uploadfile, bool ab_outgoing)
		{
			return comm.f_CreateActivity(subject,description,aRegardingType,strRegardingGUID,as_activitytype,as_location,ab_CloseActivity,as_uploadfile,ab_outgoing);
		}



		/// <summary>
		/// create a letter based on a given activity
		/// </summary>
		/// <param name="as_subject"></param>
		/// <param name="as_description"></param>
		/// <param name="RegardingGUID"></param>
		/// <param name="RegardingType"></param>
		/// <param name="as_location"></param>
		/// <param name="boolCloseActivity"></param>
		/// <param name="strfilename"></param>
		/// <returns></returns>
		public string f_CreateLetterActivity(string as_subject,
			string as_description,
			string RegardingGUID,
			string RegardingType,
			string as_location,
			bool boolCloseActivity,
			string strfilename,
			bool ab_outgoing)
		{
			return comm.f_CreateLetterActivity(as_subject,
				as_description,
				RegardingGUID,
				RegardingType,
				as_location,
				boolCloseActivity,
				strfilename,
				ab_outgoing);
		}



		/// <summary>
		/// create a Email (Acitivty) based on MS CRM Activity
		/// And set the To - The "as_to"
		/// </summary>
		/// <param name="as_subject"></param>
		/// <param name="as_description"></param>
		/// <param name="RegardingGUID"></param>
		/// <param name="RegardingType"></param>
		/// <param name="as_location"></param>
		/// <param name="boolCloseActivity"></param>
		/// <param name="strfilename"></param>
		/// <param name="as_to"></param>
		/// <returns></returns>
		public string f_CreateEmailActivity(string as_subject,
			string as_description,
			string RegardingGUID,
			string RegardingType,
			string as_location,
			bool boolCloseActivity,
			string strfilename,
			bool ab_outgoing,
			string as_to)
		{
			return comm.f_CreateEmailActivity(as_subject,
				as_description,
				RegardingGUID,
				RegardingType,
				as_location,
				boolCloseActivity,
				strfilename,
				ab_outgoing,
				as_to);
		}





		/// <summary>
		/// create a fax based on a given activity
		/// </summary>
		/// <param name="as_subject"></param>
		/// <param name="as_description"></param>
		/// <param name="RegardingGUID"></param>
		/// <param name="RegardingType"></param>
		/// <param name="as_location"></param>
		/// <param name="boolCloseActivity"></param>
		/// <param name="strfilename"></param>
		/// <returns></returns>
		public string f_CreateFaxActivity(string as_subject,
			string as_description,
			string RegardingGUID,
			string RegardingType,
			string as_location,
			bool boolCloseActivity,
			string strfilename,
			bool ab_outgoing)
		{
			return comm.f_CreateFaxActivity(as_subject,
				as_description,
				RegardingGUID,
				RegardingType,
				as_location,
				boolCloseActivity,
				strfilename,
				ab_outgoing);
		}

		/// <summary>
		/// create a note in Microsoft CRM based on a given entity instance
		/// uploaded document will be attached to the given note
		/// if an id is given in as_OldNoteId an already existing note will be overwritten
		/// </summary>
		/// <param name="as_parentGUID">Guid of the parent instance</param>
		/// <param name="as_filename">Name of the uploaded file which will be attached to the note</param>
		/// <param name="as_parentEntity">entity the note belongs to </param>
		/// <param name="as_oldNoteID">empty or Guid of an alreadt existing note </param>
		/// <returns></returns>
		public string f_CreateNoteforActivity(string as_parentGUID,
			string as_filename,
			string as_parentEntity, 
			string as_oldNoteID,
			string as_NoteText)
		{
			return comm.f_CreateNoteforActivity(as_parentGUID,as_filename,as_parentEntity, as_oldNoteID,as_NoteText);
		}

		
		/// <summary>
		/// create a Free Document
		/// </summary>
		/// <param name="as_subject">subject of the document - displayed in the "Free Doc Title"</param>
		/// <param name="as_text">Text of the note for the Free Doc</param>
		/// <param name="as_desc">description of the Free Doc - keywords are set in this field (if selected)</param>
		/// <param name="as_archat">Valid from date - default is today</param>
		/// <param name="as_archtill">Archive till date - default is +7 years from today</param>
		/// <param name="as_folder">Folder from Free Doc Settings in Mail MErge</param>
		/// <param name="as_taxrel">Text out of Document (if enabled)</param>
		/// <param name="as_deleteorarchive">delete or archive document (selection from the ribbon)</param>
		/// <param name="as_entityreturntype">entity return type for the free doc (default agreement)</param>
		/// <param name="as_id">entity guid of the free doc</param>
		/// <param name="as_location">location of the file to be uploaded (temp on client workstation)</param>
		/// <returns>success/failure</returns>
		public string f_CreateFreeDocument(string as_subject
			, string as_text
			, string as_desc
			, string as_archat
			, string as_archtill
			, string as_folder
			, bool as_taxrel
			, int as_deleteorarchive
			, string as_entityreturntype
			, string as_id
			, string as_location)
		{
			return comm.f_CreateFreeDocument(as_subject, as_text, as_desc, as_archat, as_archtill, as_folder, as_taxrel, as_deleteorarchive, as_entityreturntype, as_id, as_location);

		}

		public string f_GetFreeDocAttributes(string _fetchxml)
		{
			return comm.f_GetFreeDocAttributes(_fetchxml);
		}

		/// <summary>
		/// deletes an Annotation/note within MS CRM
		/// </summary>
		/// <param name="as_NodeId">id of the node to be deleted </param>
		public void f_deleteNote(string as_NodeId)
		{
			comm.f_deleteNote(as_NodeId);
		}				
		/// <summary>
		/// upload selected file to be uploaded in activities or notes
		/// </summary>
		/// <param name="as_filename">file to be uploaded</param>
		/// <param name="as_parentEntity">Parent entity for the file to be uploaded</param>
		public void f_UploadAttachment(string as_filename, string as_parentEntity, string as_parentGUID, string as_NoteID)
		{

			comm.f_UploadAttachment(as_filename, as_parentEntity, as_parentGUID, as_NoteID);
		}

		/// <summary>
		/// delete a directory in sharepoint
		/// </summary>
		/// <param name="as_dir">directory name including url</param>
		/// <returns>success / failure?</returns>
		public string f_DeleteDirectory(string as_dir)
		{
			return comm.f_DeleteDirectory(as_dir);
		}		

		/// <summary>
		/// delete a file in sharepoint
		/// </summary>
		/// <param name="as_file">directory name including url</param>
		/// <returns>success / failure?</returns>
		public string f_DeleteFile(string as_file)
		{
			return comm.f_DeleteFile(as_file);
		}		

		/// <summary>
		/// create a folder in Sharepoint on the specified site and directory
		/// </summary>
		/// <param name="as_dir">folder name</param>
		/// <returns>success / failure</returns>
		public string f_CreateDirectory(string as_dir)
		{
			return comm.f_CreateDirectory(as_dir);
		}
		/// <summary>
		/// create a folder in Sharepoint on the specified site and directory
		/// </summary>
		/// <param name="as_dir">folder name</param>
		/// <returns>success / failure</returns>
		public string f_CreateDirectory(string as_dir, bool ab_Templates, string Site)
		{
			return comm.f_CreateDirectory(as_dir, ab_Templates, Site);
		}

		/// <summary>
		/// get a list of all directories in Sharepoint for the given type
		/// </summary>
		/// <param name="as_type">type of the directory - client/opp etc</param>
		/// <returns>list of directories in SharePoint for the given type</returns>
		public string[] f_GetDirectories(string as_type)
		{
			return comm.f_GetDirectories(as_type);
		}		
		
		/// <summary>
		/// get working directory of the web service
		/// </summary>
		/// <returns>name of the working directory of the web service</returns>
		public string f_GetWebVerz()
		{
			if (ServerOffline)
			{
				return commOffline.f_GetWebVerz();
			}
			else
			{
				return comm.f_GetWebVerz();
			}
		}


		/// <summary>
		/// get the cut these names entries setting
		/// </summary>
		/// <returns></returns>
		public string [] f_GetNamesToCut()
		{
			if (ServerOffline)
			{
				return commOffline.f_GetNamesToCut();
			}
			else
			{
				return comm.f_GetNamesToCut();
			}
		}


		/// <summary>
		/// get the characters which should be replaced
		/// </summary>
		/// <returns></returns>
		public string [] f_GetReplaceSpecialChars()
		{
			if (ServerOffline)
			{
				return commOffline.f_GetReplaceSpecialChars();
			}
			else
			{
				return comm.f_GetReplaceSpecialChars();
			}
		}

		/// <summary>
		/// ping to the web service
		/// </summary>
		/// <returns>result of the ping - success / failure</returns>
		public string pingWebServices()
		{
			return comm.pingWebServices();
		}

		/// <summary>
		/// upload document to sharepoint
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="strDocumentLibrary"></param>
		/// <param name="ItemName"></param>
		/// <param name="ItemValue"></param>
		/// <param name="Overwrite"></param>
		/// <param name="Site"></param>
		/// <returns></returns>
		public string f_UploadDocumentsToSharePoint(string fileName, string strDocumentLibrary, ArrayList ItemName, ArrayList ItemValue, bool Overwrite, string Site)
		{
			return comm.f_UploadDocumentsToSharePoint(fileName, strDocumentLibrary, ItemName, ItemValue, Overwrite, Site);
		}

		/// <summary>
		/// get sharepoint folder based on url string and prefix
		/// </summary>
		/// <param name="as_type"></param>
		/// <returns>name of the url or the folder</returns>
		public String f_GetSPSFolder(string as_type, string as_guid)
		{
			return comm.f_GetSPSFolder(as_type, as_guid);
		}




		/// <summary>
		/// get the name of te templates folder
		/// </summary>
		/// <returns></returns>
		public string f_GetSPSTemplatesSite()
		{
			return comm.f_GetSPSTemplatesSite();
		}


		/// <summary>
		/// get sharepoint site based on url string and prefix
		/// </summary>
		/// <param name="as_type"></param>
		/// <returns>name of the url or the folder</returns>
		public String f_GetSPSSite(string as_type)
		{
			return comm.f_GetSPSSite(as_type);
		}

		/// <summary>
		/// get sharepoint site based on url string and prefix
		/// </summary>
		/// <param name="as_type"></param>
		/// <param name="as_guid"></param>
		/// <returns></returns>
		public String f_GetSPSSaveLocation(string as_type, string as_guid, string as_filename)
		{
			return comm.f_GetSPSSaveLocation(as_type, as_guid, as_filename);
		}		
		
		/// <summary>
		/// get custom entry from webconfig
		/// </summary>
		/// <param name="as_name"></param>
		/// <returns>return value of the given key</returns>
		public string f_GetWebConfigEntry(string as_name)
		{
			if (ServerOffline)
			{
				return commOffline.f_GetWebConfigEntry(as_name);
			}
			else
			{
				return comm.f_GetWebConfigEntry(as_name);
			}
		}
		

		/// <summary>
		/// check whether SPS is to be used for attachments
		/// </summary>
		/// <returns></returns>
		public string f_UseSPS()
		{
			if (ServerOffline)
			{
				return commOffline.f_UseSPS();
			}
			else
			{
				return comm.f_UseSPS();
			}
		}
		
		/// <summary>
		/// get seerver version
		/// </summary>
		/// <returns>server version</returns>
		public string GetServerVersion()
		{
			if (ServerOffline)
			{
				return commOffline.GetServerVersion();
			}
			else
			{
				return comm.GetServerVersion();
			}
		}


		/// <summary>
		/// check where documents of sharepointshould be stored
		/// </summary>
		/// <returns></returns>
		public string f_UseSPSforDocuments()
		{
			if (ServerOffline)
			{
				return commOffline.f_UseSPSforDocuments();
			}
			else
			{
				return comm.f_UseSPSforDocuments();
			}
		}
		
		/// <summary>
		/// return standard name for folders excpet for Templates
		/// </summary>
		/// <returns>name of the folder name + _documents (e.g. Accounts_Documents)</returns>
		public string f_GetSPSTemplatesFolderName()
		{
			return comm.f_GetSPSTemplatesFolderName();
		}
		
		/// <summary>
		/// return Sharepoint server
		/// </summary>
		/// <returns>name of the server</returns>
		public string f_GetSPSServerName()
		{
			return comm.f_GetSPSServerName();
		}
		
		
		/// <summary>
		/// get a list of all many to many entities - returns a list of name value pairs of all entities
		/// </summary>
		public string [] f_GetM2MList()
		{
			if (ServerOffline)
			{
				return commOffline.f_GetM2MList();
			}
			else
			{
				return comm.f_GetM2MList();
			}
		}
		
		
		/// <summary>
		/// get SPS extra Entities - returns a list of entities
		/// </summary>
		/// <returns>with semikolon seperated list of SPS-Entity relation</returns>
		public string f_GetEntitiesExtraCurve()
		{
			if (ServerOffline)
			{
				return commOffline.f_GetEntitiesExtraCurve();
			}
			else
			{
				return comm.f_GetEntitiesExtraCurve();
			}
		}





		/// <summary>
		/// get SPS extra Entities - returns a list of entities
		/// </summary>
		/// <returns>with semikolon seperated list of SPS-Entity relation</returns>
		public string f_GetEntitiesExtra()
		{
			if (ServerOffline)
			{
				return commOffline.f_GetEntitiesExtra();
			}
			else
			{
				return comm.f_GetEntitiesExtra();
			}
		}

		/// <summary>
		/// get a list of all files in the folder - returns a string array. First entry is the file-Guid, then the filename
		/// </summary>
		/// <param name="as_directory"></param>
		/// <param name="as_site"></param>
		/// <returns></returns>
		public string[] f_GetFiles(string as_directory, string as_site)
		{				
			return comm.f_GetFiles(as_directory, as_site);
		}

		/// <summary>
		/// Log SOAP/Web Service Error - direct log to log file - 
		/// </summary>
		/// <param name="e"></param>
		/// <param name="strParameter1"></param>
		/// <param name="strParameter2"></param>
		/// <param name="strFehler"></param>
		public void f_Error(SoapException e, string strParameter1, string strParameter2, string strFehler)
		{
			comm.f_Error(e, strParameter1, strParameter2, strFehler);
		}

		/// <summary>
		/// Log SOAP/Web Service Error - direct log to log file - 
		/// </summary>
		/// <param name="e"></param>
		/// <param name="strParameter1"></param>
		/// <param name="strParameter2"></param>
		/// <param name="strFehler"></param>
		public void f_Error(Exception e, string strParameter1, string strParameter2, string strFehler)
		{
			comm.f_Error(e, strParameter1, strParameter2, strFehler);
		}

		/// <summary>
		/// this functiton supports the caching and is called directly after starting Outlook and instantiating the require objects
		/// to do a license check and to get some other basic caching objects cached
		/// </summary>
		public static void InitCaching()
		{
			if (!ServerOffline)
			{
				try
				{
					// Each of the first three queries gets one retry. A second failure propagates
					// to the caller of InitCaching.
					licInformationRes = comm.f_License_Count(ref licInformationBU,ref licInformationCnt);
				}
				catch
				{
					licInformationRes = comm.f_License_Count(ref licInformationBU,ref licInformationCnt);
				}

				try
				{
					comm.entities(true);
				}
				catch
				{
					comm.entities(true);
				}
				try
				{
					comm.entities(true, true);

				}
				catch
				{
					comm.entities(true, true);
				}
				// Failures in this last group are swallowed, and the remaining calls in the group
				// are skipped.
				try
				{
					comm.f_GetNamesToCut();
					comm.f_GetReplaceSpecialChars();
					comm.f_GetM2MList();
					comm.f_GetEntitiesExtraCurve();
					comm.f_GetEntitiesExtra();
					comm.f_GetAdditionalEntities();
					comm.f_GetEntitiesDontShow();

				}
				catch(Exception)
				{
				}
				
				

			}
			else
			{
				// Offline, only the entity list is warmed.
				commOffline.entities(true);
			}
		}
		/// <summary>
		/// ping web service and Remoting to see if still connection is alive
		/// </summary>
		public static bool Ping()
		{
			// Offline mode has no web service to reach, so it always counts as alive.
			if (ServerOffline) 
			{
				return true;
			}

			try
			{
				// Any exception from the ping counts as a lost connection.
				comm.pingWebServices();

				return true;

			}
			catch
			{
				return false;
			}
		}

		public void NotifyStartRemoteAccess()
		{
			// With no subscribers, notification is a no-op.
			if (iStartRemoteAccess!=null)
			{
				iStartRemoteAccess();
			}
		}

		public void NotifyEndRemoteAccess()
		{
			if (iEndRemoteAccess!=null)
			{
				// Callers that pass no method name are reported as "Unknown caller".
				iEndRemoteAccess("Unknown caller");
			}
		}

		public void NotifyEndRemoteAccess(string methodName)
		{
			if (iEndRemoteAccess!=null)
			{
				iEndRemoteAccess(methodName);
			}
		}

		public bool IsServerValid()
		{
			return !invalidServer;
		}

		/// <summary>
		/// Raised by the CRM client after a new login. It rebuilds the client, re-warms the caches
		/// and reloads the license data.
		/// </summary>
		private static void comm_OnLoginChange()
		{
			try
			{
				invalidServer=false;
				ResetCommunication();
				try
				{
					licInformationRes = comm.f_License_Count(ref licInformationBU,ref licInformationCnt);
					// The failure flag is cleared only once the license query has succeeded. A
					// second failure leaves it set, and that exception is swallowed by the outer
					// catch.
					loginFailureNoticed=false;
				}
				catch
				{
					licInformationRes = comm.f_License_Count(ref licInformationBU,ref licInformationCnt);
					loginFailureNoticed=false;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clears the cached license data back to its empty state. The next online f_License_Count
		/// then queries the server again instead of returning stale values.
		/// </summary>
		private static void comm_OnLoginFailed()
		{
			try
			{
				loginFailureNoticed=true;
				try
				{
					licInformationRes = -1;
					licInformationBU="";
					licInformationCnt=0;
				}
				catch{}
			}
			catch{}
		}

		public bool IsServerOffLine()
		{
			return ServerOffline;
		}

		private static void comm_OnInvalidVersion(string version)
		{
			// Set and cleared by the version events of the client in use.
			invalidServer = true;
		}

		private static void comm_OnValidVersion(string version)
		{
			invalidServer = false;
		}
	}
}
