/*
 * Declares the contract between the client library and the remoting server, grouped by task:
 * server settings, entity and query metadata, FetchXML queries, creating activities and notes,
 * file system and SharePoint locations, configuration entries and server state. Across the
 * remoting boundary every argument and result is passed as a copy: strings, numbers and
 * serializable types such as ArrayList, string arrays and exceptions. Ref parameters are sent back
 * to the caller. Both sides are bound to this type, so a changed signature has to reach the client
 * and the server together.
 */
using System;
using System.Collections;
using System.Web.Services.Protocols;

namespace IRemoteService
{
    /// <summary>
    /// What the client library calls on the remoting server. The list methods return null and
    /// leave their result in the shared-memory segment "entityattributes".
    /// </summary>
    public interface IRemoteService
    {
        string GetServerName();
        void SetServerName(string val);
        string getuserid();
        string Getm2mExtraEntityfromDoc();
        void Setm2mExtraEntityfromDoc(string val);
        string GetMoreContactsfromDoc();
        void SetMoreContactsfromDoc(string val);
        string GetMoreContactsTablesfromDoc();
        void SetMoreContactsTablesfromDoc(string val);
        ArrayList RealyAllEntities();
        ArrayList entities(bool lb_showall);
        ArrayList entities(bool lb_showall, bool lb_entitiesonly);
        ArrayList ListRelationShips(string a_entity, bool ab_referencesTo);
        void entityattributes(string a_entity);
        ArrayList savedquery(string as_entity, string as_orgname);
        ArrayList userquery(string as_entity);
        int f_GetEntityNumber(string as_entity);
        string f_fetchxml_direct(string as_fetchxml);
        /// <summary>
        /// ClientExample calls the client library's method of this name with ("",
        /// "&lt;columns&gt;&lt;column&gt;name&lt;/column&gt;&lt;/columns&gt;", "", "account", true,
        /// ""). That shows as_columnsXML as a columns element listing column names, and as_entity
        /// as an entity's name.
        /// </summary>
        string f_FetchXML(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname);
        /// <summary>
        /// Takes f_FetchXML's six parameters in the same order, followed by ab_searchname and
        /// as_additionallinks.
        /// </summary>
        string f_FetchXML_with_links(string as_name, string as_columnsXML, string as_additionalcondition, string as_entity, bool ab_and, string as_searchname, bool ab_searchname, string as_additionallinks);
        string f_Fetch_CurrentUser(string as_columnsXML);
        void f_campaign_status();
        /// <summary>
        /// Remoting sends both ref parameters back to the caller, so the method can return two more
        /// values beside its int result.
        /// </summary>
        int f_License_Count(ref string as_bu, ref int ai_anzahl);
        string f_DeleteActivity(string as_ActivityGuid, string as_EntityName);
        /// <summary>
        /// Unlike the letter, e-mail and fax creators below, this takes the regarding type before
        /// the regarding GUID, so arguments cannot be moved between these methods unchanged.
        /// </summary>
        string f_CreateActivity(string subject, string description, string aRegardingType, string strRegardingGUID, string as_activitytype, string as_location, bool ab_CloseActivity, string as_uploadfile, bool ab_outgoing);
        string f_CreateLetterActivity(string as_subject, string as_description, string RegardingGUID, string RegardingType, string as_location, bool boolCloseActivity, string strfilename, bool ab_outgoing);
        /// <summary>
        /// Has the same parameters as the letter and fax creators, plus as_to at the end.
        /// </summary>
        string f_CreateEmailActivity(string as_subject, string as_description, string RegardingGUID, string RegardingType, string as_location, bool boolCloseActivity, string strfilename, bool ab_outgoing, string as_to);
        string f_CreateFaxActivity(string as_subject, string as_description, string RegardingGUID, string RegardingType, string as_location, bool boolCloseActivity, string strfilename, bool ab_outgoing);
        string f_CreateFreeDocument(string as_subject, string as_text, string as_desc, string as_archat, string as_archtill, string as_folder, bool as_taxrel, int as_deleteorarchive, string as_entityreturntype, string as_id, string as_location);
        string f_GetFreeDocAttributes(string _fetchxml);
        string f_CreateNoteforActivity(string as_parentGUID, string as_filename, string as_parentEntity, string as_oldNoteID, string as_NoteText);
        void f_deleteNote(string as_NodeId);
        void f_UploadAttachment(string as_filename, string as_parentEntity, string as_parentGUID, string as_NoteID);
        string f_DeleteDirectory(string as_dir);
        string f_DeleteFile(string as_file);
        string f_CreateDirectory(string as_dir);
        string f_CreateDirectory(string as_dir, bool ab_Templates, string Site);
        string[] f_GetDirectories(string as_type);
        string f_GetWebVerz();
        string[] f_GetNamesToCut();
        string[] f_GetReplaceSpecialChars();
        string pingWebServices();
        string f_UploadDocumentsToSharePoint(string fileName, string strDocumentLibrary, ArrayList ItemName, ArrayList ItemValue, bool Overwrite, string Site);
        string f_GetSPSFolder(string as_type, string as_guid);
        string f_GetSPSTemplatesSite();
        string f_GetSPSSite(string as_type);
        string f_GetSPSSaveLocation(string as_type, string as_guid, string as_filename);
        string f_GetWebConfigEntry(string as_name);
        string f_UseSPS();
        string GetServerVersion();
        string f_UseSPSforDocuments();
        string f_GetSPSTemplatesFolderName();
        string f_GetSPSServerName();
        string[] f_GetM2MList();
        string f_GetEntitiesExtraCurve();
        string f_GetEntitiesExtra();
        string[] f_GetFiles(string as_directory, string as_site);
        /// <summary>
        /// Overload resolution picks this form only when the caller's static type is SoapException.
        /// Anything else uses the Exception form, including a SoapException held in an Exception
        /// variable.
        /// </summary>
        void f_Error(SoapException e, string strParameter1, string strParameter2, string strFehler);
        void f_Error(Exception e, string strParameter1, string strParameter2, string strFehler);
        bool IsServerReady();
        bool IsServerOffLine();
        void NotifyEndRemoteAccess(string methodName);
    }
}
