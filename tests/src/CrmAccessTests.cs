/*
 * Runs the crm_access client against a fresh copy of the sample organisation for each test.
 * Connect makes that copy, signs in as administrator, calls entities(true) and hands back the path
 * of the copy's records.xml. The tests then check relations, saved and user queries, generated and
 * paged FetchXML, letter activity creation, customizability flags, onload script insertion and
 * lookup attributes with their linked entities. Some assertions read records.xml or
 * customizations.xml directly to see what a call wrote.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DalroRo;
using SharedObjects;
using Xunit;

namespace Tests
{
	public class CrmAccessTests
	{
		/// <summary>
		/// NewOrg runs before the client is built, so every test connects to its own untouched
		/// copy; records receives that copy's records.xml path for later file checks.
		/// </summary>
		static crm_access Connect(out string records)
		{
			records = H.NewOrg();
			crm_access c = new crm_access("localhost", "administrator", "x", "CRM");
			c.entities(true);
			return c;
		}

		[Fact]
		public void OtherCallsWorkOnTheServer()
		{
			string records;
			crm_access c = Connect(out records);
			ArrayList rels = c.ListRelationShips("account", true);
			Assert.Contains(rels.Cast<relation>(), r => r.Type == "TO" && r.ReferencingEntity == "contact" && r.ReferencingAttribute == "accountid" && r.ReferencedAttribute == "accountid");
			Assert.Contains(rels.Cast<relation>(), r => r.Type == "FROM" && r.ReferencingAttribute == "primarycontactid" && r.ReferencedEntity == "contact");
			// Compares the names with a culture-ordered copy of themselves, so the relations must
			// already come back sorted by name.
			Assert.Equal(rels.Cast<relation>().Select(r => r.Name).OrderBy(n => n, StringComparer.CurrentCulture), rels.Cast<relation>().Select(r => r.Name));

			// Assert.Single returns the only element, so the sample must hold exactly one saved
			// query and one user query.
			DalroRo.savedquery_list sq = (DalroRo.savedquery_list)Assert.Single(c.savedquery());
			Assert.Equal("Active Contacts", sq.Name);
			DalroRo.userquery_list uq = (DalroRo.userquery_list)Assert.Single(c.userquery());
			Assert.Contains("Vienna", uq.FetchXML);

			string cols = "<columns><column>name</column></columns>";
			// The assertions expect "Adv" to select Adventure Works and leave Blue Yonder out.
			string r1 = c.f_FetchXML("Adv", cols, "", "account", true, "name", true);
			Assert.Contains("<name>Adventure Works</name>", r1);
			Assert.DoesNotContain("Blue Yonder", r1);
			string r2 = c.f_FetchXML_with_links("", cols, "<condition attribute='address1_city' operator='eq' value='Graz'/>", "account", true, "name", false,
				"<link-entity name='contact' from='accountid' to='accountid'><attribute name='fullname'/></link-entity>");
			// Attributes from a linked entity come back as elements named entity.attribute, here
			// contact.fullname.
			Assert.Contains("<contact.fullname>Hans Huber</contact.fullname>", r2);
			Assert.DoesNotContain("Adventure", r2);
			// is_fetch is expected to hold the last built fetch, with the condition wrapped in an
			// and filter.
			Assert.Contains("<filter type='and'>", c.is_fetch);

			string id = c.f_CreateLetterActivity("Offer", "text", "30000000-0000-0000-0000-000000000001", "account", "", false, "", true);
			// The returned id must be a 36-character lowercase GUID; the next two assertions find
			// the activity row and its party row under that id in records.xml.
			Assert.Matches("^[0-9a-f-]{36}$", id);
			string data = File.ReadAllText(records);
			Assert.Contains("activityid=\"" + id + "\" statecode=\"0\"", data);
			Assert.Contains("activityid=\"" + id + "\" participationtypemask=\"2\" partyid=\"30000000-0000-0000-0000-000000000001\"", data);

			Assert.True(c.f_IsEntityCustomizable("account"));
			Assert.False(c.f_IsEntityCustomizable("businessunit"));

			// customizations.xml sits in the same organisation folder as records.xml.
			string custom = Path.Combine(Path.GetDirectoryName(records), "customizations.xml");
			c.f_change_onload();
			string once = File.ReadAllText(custom);
			Assert.Contains("<event name=\"onload\" application=\"false\" active=\"true\">", once);
			Assert.Contains("<script><![CDATA[/*BELMETIX.COM Do not change this lines!*/", once);
			c.f_change_onload();
			// A second call leaves the file exactly as the first left it, so repeating the change
			// adds nothing.
			Assert.Equal(once, File.ReadAllText(custom));
			// a main form with only an onsave event gets its onload event beside it
			File.WriteAllText(custom, once.Replace("name=\"onload\"", "name=\"onsave\""));
			c.f_change_onload();
			Assert.Contains("<event name=\"onsave\"", File.ReadAllText(custom));
			Assert.Contains("<event name=\"onload\"", File.ReadAllText(custom));
		}

		/// <summary>
		/// count='1' asks for one record per page, so the three sample accounts need three pages;
		/// each name must appear exactly once in the merged result.
		/// </summary>
		[Fact]
		public void FetchDirectMergesAllPages()
		{
			string records;
			crm_access c = Connect(out records);
			string r = c.f_fetchxml_direct("<fetch mapping='logical' count='1'><entity name='account'><attribute name='name'/></entity></fetch>");
			Assert.Equal(3, Regex.Matches(r, "<result>").Count);
			foreach (string n in new string[] { "Adventure Works", "Blue Yonder", "Contoso" }) Assert.Single(Regex.Matches(r, n).Cast<Match>());
			// An unknown entity is reported in the returned text rather than thrown.
			Assert.Contains("Unknown entity", c.f_fetchxml_direct("<fetch><entity name='nothing'/></fetch>"));
		}

		[Fact]
		public void EntityAttributesCarryLookupsWithTheirLinkedEntities()
		{
			string records;
			crm_access c = Connect(out records);
			ArrayList contact = c.entityattributes("contact");
			entityattributes parent = contact.Cast<entityattributes>().Single(a => a.Name == "parentcustomerid");
			// The parentcustomerid lookup lists account first and contact second as its linked
			// entities, and each linked entity carries its own attributes.
			Assert.Equal(new[] { "account", "contact" }, parent.l_entity.Cast<entity>().Select(e => e.Name));
			Assert.Contains(((entity)parent.l_entity[0]).l_entityattributes.Cast<entityattributes>(), a => a.Name == "address1_city");
			entityattributes owner = contact.Cast<entityattributes>().Single(a => a.Name == "ownerid");
			Assert.Equal("systemuser", ((entity)owner.l_entity[0]).Name);
			// Besides ownerid, the list holds an extra entry named systemuser whose display name
			// is USER.
			Assert.Contains(contact.Cast<entityattributes>(), a => a.Name == "systemuser" && a.DisplayName == "USER");

			ArrayList quote = c.entityattributes("quote");
			entityattributes product = quote.Cast<entityattributes>().Single(a => a.Name == "quotedetail");
			Assert.Equal("quotedetail", ((entity)product.l_entity[0]).Name);
			entityattributes customer = quote.Cast<entityattributes>().Single(a => a.Name == "customerid");
			// customerid leads to account, whose primarycontactid leads to contact's attributes,
			// so lookups are resolved two levels deep.
			entityattributes primary = ((entity)customer.l_entity[0]).l_entityattributes.Cast<entityattributes>().Single(a => a.Name == "primarycontactid");
			Assert.Contains(primary.l_entityattributes.Cast<entityattributes>(), a => a.Name == "fullname" && a.EntityName == "contact");
		}
	}
}
