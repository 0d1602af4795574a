/*
 * Forwards calls to the remote service held by a RemoteClient and turns most failures into
 * fallback values instead of exceptions. Most members pass their arguments to rc.RemoteService and
 * then call rc.NotifyEndRemoteAccess. On success that call gets a short tag; on failure it gets
 * the tag plus the exception message. Most members then return a fallback such as null, an empty
 * string, -1, 0 or false. The list methods work in two steps: the remote call first, then a read
 * of the shared memory segment named "entityattributes", whose struct array is converted item by
 * item with FromStruct into an ArrayList. Two nested comparers order such lists by display name.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Web.Services.Protocols ;

using System.Windows.Forms;


using ComToMSCRM.CrmServices;


namespace RemoteClient 
{
	#region CommunicateToMSCRM3 Remote

	public class CommunicateToMSCRM3Remote
	{

		/// <summary>
		/// The RemoteClient handed to the constructor; every remote call and notification goes
		/// through it. If it is null, every member that uses it throws NullReferenceException, even
		/// those with try blocks, because their catch blocks also call rc.NotifyEndRemoteAccess.
		/// </summary>
		private RemoteClient rc = null;

		/// <summary>
		/// Only stores the client; no remote call happens here, so construction does not depend on
		/// the service being reachable.
		/// </summary>
		public CommunicateToMSCRM3Remote(string ls_port, RemoteClient inRC)
		{
			rc = inRC ;
		}

		/// <summary>
		/// Neither accessor catches exceptions, so a failing remote call reaches the caller and the
		/// notification is skipped; on success NotifyEndRemoteAccess gets an empty tag.
		/// </summary>
		public string ServerName {
			get {
				string retValue = rc.RemoteService.GetServerName() ;
				rc.NotifyEndRemoteAccess("");
				return retValue ;
			}
			set { 
				rc.RemoteService.SetServerName(value);
				rc.NotifyEndRemoteAccess("");
			}
		}

		/// <summary>
		/// The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss, and the invariant culture
		/// keeps the text independent of the user's regional settings. Fractional seconds and any
		/// time zone or DateTime.Kind information are dropped from the string.
		/// </summary>
		public static ComToMSCRM.CrmServices.CrmDateTime ConvertDateTime(System.DateTime value)
		{
			ComToMSCRM.CrmServices.CrmDateTime crmDateTime = new ComToMSCRM.CrmServices.CrmDateTime();
			crmDateTime.Value = String.Format(CultureInfo.InvariantCulture, "{0:s}", value);
			return crmDateTime;
		}

		/// <summary>
		/// A successful call returns the remote value without any notification. On failure the
		/// message is reported and an empty string comes back, so an empty result can mean either
		/// an empty id or a failed call.
		/// </summary>
		public string  getuserid() {
			try {
				return rc.RemoteService.getuserid() ;
			}
			catch(System.Exception ex)
			{
				rc.NotifyEndRemoteAccess("getuserid " + ex.Message );
				return "" ;
			}
		}

		/// <summary>
		/// Both accessors report the same tag on success; failure tags add "get" or "set" plus the
		/// message. A failed get yields an empty string, while a failed set is swallowed, so the
		/// caller gets no sign that the value was not stored.
		/// </summary>
		public string m2mExtraEntityfromDoc
		{
			get {
				try
				{
					string retValue = rc.RemoteService.Getm2mExtraEntityfromDoc() ;
					rc.NotifyEndRemoteAccess("m2mExtraEntityfromDoc");
					return retValue ;
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("m2mExtraEntityfromDoc get " + ex.Message );
					return "" ;
				}
			}
			set {
				try
				{
					rc.RemoteService.Setm2mExtraEntityfromDoc(value) ;
					rc.NotifyEndRemoteAccess("m2mExtraEntityfromDoc");
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("m2mExtraEntityfromDoc set " + ex.Message );
				}
			}
		}

		/// <summary>
		/// Same get/set pattern as m2mExtraEntityfromDoc: an empty string on a failed get and a
		/// silent failure on a set.
		/// </summary>
		public string MoreContactsfromDoc
		{
			get {
				try
				{
					string retValue = rc.RemoteService.GetMoreContactsfromDoc() ;
					rc.NotifyEndRemoteAccess("MoreContactsfromDoc");
					return retValue ;
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("MoreContactsfromDoc get " + ex.Message );
					return "" ;
				}
			}
			set {
				try
				{
					rc.RemoteService.SetMoreContactsfromDoc(value) ;
					rc.NotifyEndRemoteAccess("MoreContactsfromDoc");
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("MoreContactsfromDoc set " + ex.Message );
				}
			}
		}

		/// <summary>
		/// Same pattern again, with its own tag so failures of the two contact properties can be
		/// told apart in the notifications.
		/// </summary>
		public string MoreContactsTablesfromDoc
		{
			get {
				try
				{
					string retValue = rc.RemoteService.GetMoreContactsTablesfromDoc() ;
					rc.NotifyEndRemoteAccess("MoreContactsTablesfromDoc");
					return retValue ;
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("MoreContactsTablesfromDoc get " + ex.Message );
					return "" ;
				}
			}
			set {
				try
				{
					rc.RemoteService.SetMoreContactsTablesfromDoc(value);
					rc.NotifyEndRemoteAccess("MoreContactsTablesfromDoc");
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("MoreContactsTablesfromDoc set " + ex.Message );
				}
			}
		}

		/// <summary>
		/// Success is not reported here; only failures reach NotifyEndRemoteAccess. The method
		/// returns null if the remote call fails twice or a later step throws. If only the
		/// conversion loop fails, it still returns the list built so far.
		/// </summary>
		public System.Collections.ArrayList RealyAllEntities() {
			string lastansatz = "";
			try
			{
				// The first failure is reported with lastansatz still empty, then the call is
				// repeated once outside any inner handler. A second failure therefore drops to the
				// outer catch, which returns null with "//" as the marker part of its message.
				try
				{
					rc.RemoteService.RealyAllEntities();
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("entities set " + ex.Message + "/" + lastansatz + "/");
					rc.RemoteService.RealyAllEntities();
				}
				// lastansatz gains one digit per finished step, so the outer catch message shows
				// how far the method got. For example, if the cast of GetData's result throws,
				// lastansatz holds "23" and the report ends with "/23/".
				lastansatz = lastansatz + "2";
				// The segment is opened only after the remote call has returned, so the read sees
				// what that call left in the segment.
				Remoting.SharedMemory.Segment entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				lastansatz = lastansatz + "3";
				// If the segment holds anything but an entitystruct array, the cast throws
				// InvalidCastException and the outer catch returns null.
				SharedObjects.entitystruct[] result = (SharedObjects.entitystruct[]) entityattributes_segment.GetData();
				lastansatz = lastansatz + "4";
				System.Collections.ArrayList arrayList = new System.Collections.ArrayList() ;
				lastansatz = lastansatz + "5";
				// Conversion errors show a modal message box but are not rethrown, so the entities
				// converted before the failure stay in the list, which is still returned. A null
				// array also ends up here, because foreach over null throws
				// NullReferenceException, and the result is then an empty list.
				try	{
					foreach(SharedObjects.entitystruct t in result)
					{
						arrayList.Add(SharedObjects.entity.FromStruct(t));
					}
				}
				catch(System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				lastansatz = lastansatz + "6";
				return arrayList ;
			}
			catch(System.Exception ex)
			{
				rc.NotifyEndRemoteAccess("entities set " + ex.Message + "/" + lastansatz + "/");
				return null;
			}
		}

		/// <summary>
		/// Same sequence as RealyAllEntities, with the single retry and the lastansatz digits, but
		/// the remote call receives lb_showall. The failure tags also read "entities set".
		/// </summary>
		public System.Collections.ArrayList entities(bool lb_showall) {
			string lastansatz = "" ;
			try
			{
				try
				{
					rc.RemoteService.entities(lb_showall);
				}
				catch(System.Exception ex)
				{
					rc.NotifyEndRemoteAccess("entities set " + ex.Message + "/" + lastansatz + "/");
					rc.RemoteService.entities(lb_showall);
				}
				lastansatz = lastansatz + "2";
				Remoting.SharedMemory.Segment entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				lastansatz = lastansatz + "3";
				SharedObjects.entitystruct[] result = (SharedObjects.entitystruct[]) entityattributes_segment.GetData();
				lastansatz = lastansatz + "4";
				System.Collections.ArrayList arrayList = new System.Collections.ArrayList() ;
				lastansatz = lastansatz + "5";
				try	{
					foreach(SharedObjects.entitystruct t in result){
						arrayList.Add(SharedObjects.entity.FromStruct(t));
					}
				}
				catch(System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				lastansatz = lastansatz + "6";
				return arrayList ;
			}
			catch(System.Exception ex)
			{
				// Reached when the retry also fails or a later step throws. This null differs from
				// the empty or partial list returned when only the conversion loop fails.
				rc.NotifyEndRemoteAccess("entities set " + ex.Message + "/" + lastansatz + "/");
				return null;
			}
		}

		/// <summary>
		/// Unlike the one-argument overload there is no retry: any failure of the remote call goes
		/// straight to the catch and null is returned. A run that reaches the end is reported as
		/// "entities/2", even if the conversion loop hit an error.
		/// </summary>
		public System.Collections.ArrayList entities(bool lb_showall,bool lb_entitiesonly) {
			Remoting.SharedMemory.Segment entityattributes_segment = null ;
			SharedObjects.entitystruct[] result = null ;
			System.Collections.ArrayList arrayList = null ;
			try{
				rc.RemoteService.entities(lb_showall,lb_entitiesonly);
				entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				result = (SharedObjects.entitystruct[]) entityattributes_segment.GetData();
				arrayList = new System.Collections.ArrayList() ;
				try	{
					foreach(SharedObjects.entitystruct t in result){
						arrayList.Add(SharedObjects.entity.FromStruct(t));
					}
				}
				catch(System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				rc.NotifyEndRemoteAccess("entities/2" );
				return arrayList ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("entities get " + ex.Message );
				return null;
			}
		}

		public System.Collections.ArrayList ListRelationShips(string a_entity,bool ab_referencesTo) {
			Remoting.SharedMemory.Segment entityattributes_segment = null ;
			SharedObjects.relationstruct[] result = null ;
			System.Collections.ArrayList arrayList = null ;
			try {
				// The START and END notifications carry DateTime.Now, formatted in the current
				// culture, around the remote call, so the two entries bracket how long that call
				// took.
				rc.NotifyEndRemoteAccess("ListRelationShips START" + DateTime.Now.ToString() );
				rc.RemoteService.ListRelationShips(a_entity,ab_referencesTo);
				rc.NotifyEndRemoteAccess("ListRelationShips END" + DateTime.Now.ToString() );
				entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				// The same segment name as the entity methods is read here, but cast to
				// relationstruct[]; if the segment holds any other array type, the cast throws and
				// null is returned.
				result = (SharedObjects.relationstruct[]) entityattributes_segment.GetData();
				arrayList = new System.Collections.ArrayList() ;
				try{
					foreach(SharedObjects.relationstruct t in result){
						arrayList.Add(SharedObjects.relation.FromStruct(t));
					}
				}
				catch(System.Exception ex){
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				rc.NotifyEndRemoteAccess("ListRelationShips get" );
				return arrayList ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("ListRelationShips get " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Same two-step protocol for attribute records: if conversion breaks partway, the partial
		/// list is returned and still reported as "entityattributes retrieve".
		/// </summary>
		public System.Collections.ArrayList entityattributes(string a_entity) {
			Remoting.SharedMemory.Segment entityattributes_segment = null ;
			SharedObjects.entityattributestruct[] result = null ;
			System.Collections.ArrayList arrayList = null ;
			try
			{
				rc.RemoteService.entityattributes(a_entity);
				entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				result = (SharedObjects.entityattributestruct[]) entityattributes_segment.GetData();
				arrayList = new System.Collections.ArrayList() ;
				try	{
					foreach(SharedObjects.entityattributestruct t in result){
						arrayList.Add(SharedObjects.entityattributes.FromStruct(t));
					}
				}
				catch(System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				rc.NotifyEndRemoteAccess("entityattributes retrieve" );
				return arrayList ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("entityattributes get " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Unlike the other list methods, a failure here returns a new empty ArrayList rather than
		/// null, so callers can iterate the result without a null check.
		/// </summary>
		public System.Collections.ArrayList savedquery(string as_entity,string as_orgname) {
			Remoting.SharedMemory.Segment entityattributes_segment = null ;
			SharedObjects.savequery_liststruct[] result = null ;
			System.Collections.ArrayList arrayList = null ;
			try
			{
				rc.RemoteService.savedquery(as_entity,as_orgname);
				entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				result = (SharedObjects.savequery_liststruct[]) entityattributes_segment.GetData();
				arrayList = new System.Collections.ArrayList() ;
				try	{
					foreach(SharedObjects.savequery_liststruct t in result){
						arrayList.Add(SharedObjects.savedquery_list.FromStruct(t));
					}
				}
				catch(System.Exception ex){
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				rc.NotifyEndRemoteAccess("savedquery");
				return arrayList ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("savedquery get " + ex.Message );
				return new System.Collections.ArrayList() ;
			}
		}

		/// <summary>
		/// Returns null on failure, unlike savedquery, so callers must check before iterating.
		/// </summary>
		public System.Collections.ArrayList userquery(string as_entity) {
			Remoting.SharedMemory.Segment entityattributes_segment = null ;
			SharedObjects.userquery_liststruct[] result = null ;
			System.Collections.ArrayList arrayList = null ;
			try
			{
				rc.RemoteService.userquery(as_entity);
				entityattributes_segment = new Remoting.SharedMemory.Segment("entityattributes",Remoting.SharedMemory.SharedMemoryCreationFlag.Create, 0) ;
				result = (SharedObjects.userquery_liststruct[]) entityattributes_segment.GetData();
				arrayList = new System.Collections.ArrayList() ;
				try	{
					foreach(SharedObjects.userquery_liststruct t in result){
						arrayList.Add(SharedObjects.userquery_list.FromStruct(t));
					}
				}
				catch(System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show("Err " + ex.Message );
				}
				rc.NotifyEndRemoteAccess("userquery");
				return arrayList ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("userquery get " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// A failed call returns -1 and is reported with the exception message.
		/// </summary>
		public int f_GetEntityNumber(string as_entity) {
			try
			{
				int retValue = rc.RemoteService.f_GetEntityNumber(as_entity);
				rc.NotifyEndRemoteAccess("f_GetEntityNumber");
				return retValue ;
			}
			catch(System.Exception ex)
			{
				rc.NotifyEndRemoteAccess("f_GetEntityNumber " +ex.Message );
				return -1;
			}
		}

		/// <summary>
		/// The fetch XML string is forwarded unchanged; a null result means the remote call threw,
		/// so callers must check for it before parsing.
		/// </summary>
		public string f_fetchxml_direct(string as_fetchxml) {
			try{
				string retValue = rc.RemoteService.f_fetchxml_direct(as_fetchxml);
				rc.NotifyEndRemoteAccess("f_fetchxml_direct/1");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_fetchxml_direct " +ex.Message );
				return null;
			}
		}

		/// <summary>
		/// The six arguments are forwarded in declaration order, and the remote result is returned
		/// unchanged, or null on failure.
		/// </summary>
		public string f_FetchXML(string as_name, string as_columnsXML,string as_additionalcondition,string as_entity,bool ab_and, string as_searchname) {
			try{
				string retValue = rc.RemoteService.f_FetchXML(as_name,as_columnsXML,as_additionalcondition,as_entity,ab_and,as_searchname);
				rc.NotifyEndRemoteAccess("f_fetchxml_direct/6");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_fetchxml " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Extends f_FetchXML's argument list with ab_searchname and as_additionallinks, forwarded
		/// in the same order; null on failure.
		/// </summary>
		public string f_FetchXML_with_links(string as_name, string as_columnsXML,string as_additionalcondition,string as_entity,bool ab_and, string as_searchname,bool ab_searchname,string as_additionallinks) {
			try{
				string retValue = rc.RemoteService.f_FetchXML_with_links(as_name,as_columnsXML,as_additionalcondition,as_entity,ab_and,as_searchname,ab_searchname,as_additionallinks);
				rc.NotifyEndRemoteAccess("f_FetchXML_with_links");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_FetchXML_with_links " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// The column XML is forwarded as given; null on failure.
		/// </summary>
		public string f_Fetch_CurrentUser(string as_columnsXML) {
			try{
				string retValue = rc.RemoteService.f_Fetch_CurrentUser(as_columnsXML);
				rc.NotifyEndRemoteAccess("f_Fetch_CurrentUser");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_Fetch_CurrentUser " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Has no result, so a failure shows only through the notification tag and message.
		/// </summary>
		public void f_campaign_status() {
			try{
				rc.RemoteService.f_campaign_status();
				rc.NotifyEndRemoteAccess("f_campaign_status");
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_campaign_status " + ex.Message );
			}
		}

		/// <summary>
		/// as_bu and ai_anzahl are ref parameters passed straight through, so values assigned by
		/// the remote service reach the caller's variables. A failure returns 0, the same value a
		/// real count of zero would give.
		/// </summary>
		public int f_License_Count(ref string as_bu, ref int ai_anzahl) {
			try
			{
				int returnValue = rc.RemoteService.f_License_Count(ref as_bu,ref ai_anzahl);
				rc.NotifyEndRemoteAccess("f_License_Count");
				return returnValue ;
			}
			catch(System.Exception  ex)
			{
				rc.NotifyEndRemoteAccess("f_License_Count " + ex.Message);
				return 0 ;
			}
		}

		/// <summary>
		/// Returns the remote result string, or null if the call threw.
		/// </summary>
		public string f_DeleteActivity(string as_ActivityGuid,string as_EntityName) {
			try{
				string retValue = rc.RemoteService.f_DeleteActivity(as_ActivityGuid,as_EntityName);
				rc.NotifyEndRemoteAccess("f_DeleteActivity");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_DeleteActivity " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Nine arguments are forwarded in declaration order; the returned string is passed back
		/// unchanged, or null on failure.
		/// </summary>
		public string f_CreateActivity(string subject, string description, string aRegardingType, string strRegardingGUID, string as_activitytype, string as_location, bool ab_CloseActivity, string as_uploadfile, bool ab_outgoing) {
			try{
				string retValue = rc.RemoteService.f_CreateActivity(subject,description,aRegardingType,strRegardingGUID,as_activitytype,as_location,ab_CloseActivity,as_uploadfile,ab_outgoing);
				rc.NotifyEndRemoteAccess("f_CreateActivity");
				return retValue ;
			}
			catch(System.Exception ex)
			{
				rc.NotifyEndRemoteAccess("f_CreateActivity " + ex.Message);
				return null ;
			}
		}

		/// <summary>
		/// Same shape as f_CreateActivity without the activity type parameter; null on failure.
		/// </summary>
		public string f_CreateLetterActivity( string as_subject,  string as_description,  string RegardingGUID, string RegardingType, string as_location,  bool boolCloseActivity,  string strfilename, bool ab_outgoing){
			try{
				string retValue = rc.RemoteService.f_CreateLetterActivity(as_subject,as_description,RegardingGUID,RegardingType,as_location,boolCloseActivity,strfilename,ab_outgoing);
				rc.NotifyEndRemoteAccess("f_CreateLetterActivity");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_CreateLetterActivity " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Same arguments as the letter variant plus as_to, which is forwarded last.
		/// </summary>
		public string f_CreateEmailActivity( string as_subject,  string as_description,  string RegardingGUID, string RegardingType, string as_location,  bool boolCloseActivity,  string strfilename, bool ab_outgoing , string as_to)
		{
			try{
				string retValue = rc.RemoteService.f_CreateEmailActivity(as_subject,as_description,RegardingGUID,RegardingType,as_location,boolCloseActivity,strfilename,ab_outgoing,as_to);
				rc.NotifyEndRemoteAccess("f_CreateEmailActivity");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_CreateEmailActivity " + ex.Message);
				return null;
			}
		}

		public string f_CreateFaxActivity( string as_subject,  string as_description,  string RegardingGUID, string RegardingType, string as_location,  bool boolCloseActivity,  string strfilename, bool ab_outgoing )
		{
			try{
				string retValue = rc.RemoteService.f_CreateFaxActivity(as_subject,as_description,RegardingGUID,RegardingType,as_location,boolCloseActivity,strfilename,ab_outgoing);
				rc.NotifyEndRemoteAccess("f_CreateFaxActivity");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_CreateFaxActivity " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// On failure a modal message box with the message and stack trace appears before the
		/// notification, so the calling thread waits until the user dismisses it;
		/// f_GetFreeDocAttributes does the same.
		/// </summary>
		public string f_CreateFreeDocument( string as_subject,  string as_text,  string as_desc,   string as_archat,  string as_archtill, string as_folder,  bool as_taxrel, int as_deleteorarchive,  string as_entityreturntype, string as_id, string as_location){
			try{
				string retValue = rc.RemoteService.f_CreateFreeDocument(as_subject,as_text,as_desc,as_archat,as_archtill,as_folder,as_taxrel,as_deleteorarchive,as_entityreturntype,as_id,as_location);
				rc.NotifyEndRemoteAccess("f_CreateFreeDocument");
				return retValue ;
			}
			catch(System.Exception ex){
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message + "Stack: " + ex.StackTrace );
				rc.NotifyEndRemoteAccess("f_CreateFreeDocument " + ex.Message);
				return null;
			}
		}

		public string f_GetFreeDocAttributes( string _fetchxml){
			try{
				string retValue = rc.RemoteService.f_GetFreeDocAttributes(_fetchxml);
				rc.NotifyEndRemoteAccess("f_GetFreeDocAttributes");
				return retValue ;
			}
			catch(System.Exception ex){
				System.Windows.Forms.MessageBox.Show("Error: " + ex.Message + "Stack: " + ex.StackTrace );
				rc.NotifyEndRemoteAccess("f_GetFreeDocAttributes " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// as_oldNoteID and as_notetext are forwarded with the rest; the remote result, or null on
		/// failure, is returned unchanged.
		/// </summary>
		public string f_CreateNoteforActivity(string as_parentGUID, string as_filename,string as_parentEntity, string as_oldNoteID, string as_notetext)
		{
			try{
				string retValue = rc.RemoteService.f_CreateNoteforActivity(as_parentGUID,as_filename,as_parentEntity,as_oldNoteID,as_notetext);
				rc.NotifyEndRemoteAccess("f_CreateNoteforActivity");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_CreateNoteforActivity " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// No result is returned, so a failed delete shows only in the notification.
		/// </summary>
		public void f_deleteNote(string as_NodeId){
			try{
				rc.RemoteService.f_deleteNote(as_NodeId);
				rc.NotifyEndRemoteAccess("f_deleteNote");
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_deleteNote " + ex.Message );
			}
		}

		/// <summary>
		/// Void like f_deleteNote; a failed upload is reported but not signalled to the caller.
		/// </summary>
		public void f_UploadAttachment(string as_filename, string as_parentEntity, string as_parentGUID, string as_NoteID){
			try{
				rc.RemoteService.f_UploadAttachment(as_filename,as_parentEntity,as_parentGUID,as_NoteID);
				rc.NotifyEndRemoteAccess("f_UploadAttachment");
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_UploadAttachment " + ex.Message );
			}
		}

		/// <summary>
		/// A null result means the remote call threw; any other string is the remote service's own
		/// answer.
		/// </summary>
		public string f_DeleteDirectory(string as_dir){
			try{
				string retValue = rc.RemoteService.f_DeleteDirectory(as_dir);
				rc.NotifyEndRemoteAccess("f_DeleteDirectory");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_DeleteDirectory " + ex.Message );
				return null;
			}
		}

		public string f_DeleteFile( string as_file ){
			try{
				string retValue = rc.RemoteService.f_DeleteFile(as_file);
				rc.NotifyEndRemoteAccess("f_DeleteFile");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_DeleteFile " + ex.Message );
				return null;
			}
		}

		public string f_GetSPSTemplatesSite(){
			try{
				string retValue = rc.RemoteService.f_GetSPSTemplatesSite();
				rc.NotifyEndRemoteAccess("f_GetSPSTemplatesSite");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetSPSTemplatesSite " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Reports with the tag "f_CreateDirectory2", which separates it from the one-argument
		/// overload in the notifications.
		/// </summary>
		public string f_CreateDirectory(string as_dir, bool ab_Templates, string Site){
			try{
				string retValue = rc.RemoteService.f_CreateDirectory(as_dir,ab_Templates,Site);
				rc.NotifyEndRemoteAccess("f_CreateDirectory2");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_CreateDirectory2 " + ex.Message );
				return null;
			}
		}

		public string f_CreateDirectory(string as_dir) {
			try{
				string retValue = rc.RemoteService.f_CreateDirectory(as_dir);
				rc.NotifyEndRemoteAccess("f_CreateDirectory");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_CreateDirectory " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Returns the remote array unchanged, or null rather than an empty array on failure.
		/// </summary>
		public string[] f_GetDirectories(string as_type){
			try{
				string[] retValue = rc.RemoteService.f_GetDirectories(as_type);
				rc.NotifyEndRemoteAccess("f_GetDirectories");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetDirectories " + ex.Message );
				return null;
			}
		}

		public string f_GetWebVerz(){
			try{
				string retValue = rc.RemoteService.f_GetWebVerz();
				rc.NotifyEndRemoteAccess("f_GetWebVerz");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetWebVerz " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// A null result means the remote call threw; any other string comes from the service.
		/// </summary>
		public string pingWebServices(){
			try{
				string retValue = rc.RemoteService.pingWebServices();
				rc.NotifyEndRemoteAccess("pingWebServices");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("pingWebServices " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// ItemName and ItemValue are forwarded as they are; no check of their contents or lengths
		/// happens here.
		/// </summary>
		public string f_UploadDocumentsToSharePoint(string fileName, string strDocumentLibrary,System.Collections.ArrayList ItemName,System.Collections.ArrayList ItemValue,bool Overwrite,string Site){
			try{
				string retValue = rc.RemoteService.f_UploadDocumentsToSharePoint(fileName,strDocumentLibrary,ItemName,ItemValue,Overwrite,Site);
				rc.NotifyEndRemoteAccess("f_UploadDocumentsToSharePoint");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f-UploadDocumentsToSharepoint " + ex.Message );
				return null;
			}
		}

		public string f_GetSPSSite(string as_type){
			try{
				string retValue = rc.RemoteService.f_GetSPSSite(as_type);
				rc.NotifyEndRemoteAccess("f_GetSPSSite");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetSPSSite " + ex.Message );
				return null;
			}
		}

		public string f_GetSPSFolder(string as_type, string as_guid){
			try{
				string retValue = rc.RemoteService.f_GetSPSFolder(as_type,as_guid);
				rc.NotifyEndRemoteAccess("f_GetSPSFolder");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetSPSFolder " + ex.Message );
				return null;
			}
		}

		public string f_GetSPSSaveLocation(string as_type, string as_guid, string as_filename){
			try{
				string retValue = rc.RemoteService.f_GetSPSSaveLocation(as_type,as_guid,as_filename);
				rc.NotifyEndRemoteAccess("f_GetSPSSaveLocation");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetSPSSaveLocation " + ex.Message );
				return null;
			}
		}

		public string f_GetWebConfigEntry(string as_Name){
			try{
				string retValue = rc.RemoteService.f_GetWebConfigEntry(as_Name);
				rc.NotifyEndRemoteAccess("f_GetWebConfigEntry");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetWebConfigEntry " + ex.Message );
				return null;
			}
		}

		public string f_UseSPSforDocuments(){
			try{
				string retValue = rc.RemoteService.f_UseSPSforDocuments();
				rc.NotifyEndRemoteAccess("f_UseSPSforDocuments");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_UseSPSforDocuments " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Both tags use the lowercase spelling "f_useSPS".
		/// </summary>
		public string f_UseSPS(){
			try{
				string retValue = rc.RemoteService.f_UseSPS();
				rc.NotifyEndRemoteAccess("f_useSPS");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_useSPS " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Returns the remote version string, or null on failure.
		/// </summary>
		public string GetServerVersion(){
			try{
				string retValue = rc.RemoteService.GetServerVersion();
				rc.NotifyEndRemoteAccess("GetServerVersion");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("GetServerVersion " + ex.Message );
				return null;
			}
		}

		public string f_GetSPSTemplatesFolderName(){
			try{
				string retValue = rc.RemoteService.f_GetSPSTemplatesFolderName();
				rc.NotifyEndRemoteAccess("f_GetSPSTemplatesFolderName");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetSPSTemplatesFolderName " + ex.Message );
				return null;
			}
		}

		public string f_GetSPSServerName(){
			try{
				string retValue = rc.RemoteService.f_GetSPSServerName();
				rc.NotifyEndRemoteAccess("f_GetSPSServerName");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetSPSServerName " + ex.Message );
				return null;
			}
		}

		public string[] f_GetNamesToCut(){
			try{
				string[] retValue = rc.RemoteService.f_GetNamesToCut();
				rc.NotifyEndRemoteAccess("f_GetNamesToCut");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetNamesToCut " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// false is returned both when the server reports it is not ready and when the call itself
		/// fails.
		/// </summary>
		public bool IsServerReady(){
			try{
				bool retValue = rc.RemoteService.IsServerReady();
				rc.NotifyEndRemoteAccess("IsServerReady");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("IsServerReady " + ex.Message );
				return false;
			}
		}

		/// <summary>
		/// Returns the remote array unchanged, or null on failure.
		/// </summary>
		public string[] f_GetReplaceSpecialChars(){
			try{
				string[] retValue = rc.RemoteService.f_GetReplaceSpecialChars();
				rc.NotifyEndRemoteAccess("f_GetReplaceSpecialChars");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetReplaceSpecialChars " + ex.Message );
				return null;
			}
		}

		public string[] f_GetM2MList(){
			try{
				string[] retValue = rc.RemoteService.f_GetM2MList();
				rc.NotifyEndRemoteAccess("f_GetM2MList");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetM2MList " + ex.Message );
				return null;
			}
		}

		public string f_GetEntitiesExtraCurve(){
			try{
				string retValue = rc.RemoteService.f_GetEntitiesExtraCurve();
				rc.NotifyEndRemoteAccess("f_GetEntitiesExtraCurve");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetEntitiesExtraCurve " + ex.Message );
				return null;
			}
		}

		public string f_GetEntitiesExtra(){
			try{
				string retValue = rc.RemoteService.f_GetEntitiesExtra();
				rc.NotifyEndRemoteAccess("f_GetEntitiesExtra");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetEntitiesExtra " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// Directory and Site are forwarded in that order; null on failure.
		/// </summary>
		public string[] f_GetFiles(string as_directory, string Site){
			try{
				string[] retValue = rc.RemoteService.f_GetFiles(as_directory,Site);
				rc.NotifyEndRemoteAccess("f_GetFiles");
				return retValue ;
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_GetFiles " + ex.Message );
				return null;
			}
		}

		/// <summary>
		/// The overload is chosen at compile time by the static type of e: an argument typed as
		/// SoapException binds here, anything else binds to the Exception overload. A failure to
		/// forward the error is only reported, never rethrown.
		/// </summary>
		public void f_Error(System.Web.Services.Protocols.SoapException e, string strParameter1, string strParameter2, string strFehler){
			try{
				rc.RemoteService.f_Error(e,strParameter1,strParameter2,strFehler);
				rc.NotifyEndRemoteAccess("f_Error soap");
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_Error " + ex.Message );
			}
		}

		public void f_Error(System.Exception e, string strParameter1, string strParameter2, string strFehler){
			try{
				rc.RemoteService.f_Error(e,strParameter1,strParameter2,strFehler);
				rc.NotifyEndRemoteAccess("f_Error exception");
			}
			catch(System.Exception ex){
				rc.NotifyEndRemoteAccess("f_Error " + ex.Message );
			}
		}

		#region class for string array sort equal to "Sort" of attributes dropdown lists

		/// <summary>
		/// Both arguments are cast to entity, so sorting a list that holds another type throws
		/// InvalidCastException, and a null element throws NullReferenceException. string.Compare
		/// uses the current culture, and a null Displayname sorts before any non-null one.
		/// </summary>
		public class StringComparerClass : IComparer {
			public int Compare(object x, object y) {
				SharedObjects.entity _first = (SharedObjects.entity)x;
				SharedObjects.entity _second = (SharedObjects.entity)y;
				return (string.Compare(_first.Displayname, _second.Displayname));
			}
		}

		/// <summary>
		/// Same rules for entityattributes items, ordered by DisplayName; the lists built by
		/// entityattributes hold that type.
		/// </summary>
		public class StringComparerClass2 : IComparer {
			public int Compare(object x, object y) {
				SharedObjects.entityattributes _first = (SharedObjects.entityattributes)x;
				SharedObjects.entityattributes _second = (SharedObjects.entityattributes)y;
				return (string.Compare(_first.DisplayName, _second.DisplayName));
			}
		}

		#endregion
	}

	#endregion

}
