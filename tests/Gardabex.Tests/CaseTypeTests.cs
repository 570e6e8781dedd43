/*
 * Creates, reads, lists, updates, deletes, imports and exports case type definitions held in typed
 * DsCaseType data sets. In these sets a type and version own groups and fields, and a field may
 * belong to a group. For each version, NewCaseType builds one type row, one group and two fields,
 * with only Street placed in the group; the administration tests share it and NewGroupId. Ids come
 * from TestDb.Unique or a shared random source, so tests do not depend on an empty database.
 */
using System;
using System.Linq;
using Gardabex.Datatypes;
using Gardabex.Logic;
using Xunit;

namespace Gardabex.Tests
{
    public class CaseTypeTests
    {
        /// <summary>
        /// Random is not thread-safe, so the single shared instance is locked on because tests may
        /// run in parallel.
        /// </summary>
        private static Random random = new Random();
        private CaseManager manager = new CaseManager();

        internal static int NewGroupId()
        {
            // Gives ids from 1 to int.MaxValue - 1, so every id is positive; clashes are unlikely
            // but possible.
            lock (random) return random.Next(1, int.MaxValue);
        }

        /// <summary>
        /// A case type with a grouped and an ungrouped field, in versions 1 to versions.
        /// </summary>
        internal static DsCaseType NewCaseType(string id, string name, int versions)
        {
            DsCaseType ds = new DsCaseType();
            for (int version = 1; version <= versions; version++)
            {
                // Each version gets its own group id.
                int group = NewGroupId();
                ds.CaseTypes.Rows.Add(id, version, name);
                ds.CaseTypeGroups.Rows.Add(group, id, version, "Address", "Where");
                ds.CaseTypeFields.Rows.Add(id, version, "Street", group, "Street", "System.String", (int)Constants.NetControlType.TextBox);
                // A null group leaves Floor outside every group.
                ds.CaseTypeFields.Rows.Add(id, version, "Floor", null, "Floor", "System.Int32", (int)Constants.NetControlType.TextBox);
            }
            return ds;
        }

        [Fact]
        public void CaseTypesAreCreatedReadListedUpdatedAndDeleted()
        {
            string id = TestDb.Unique("ct");
            manager.CreateCaseType(NewCaseType(id, "Water leak", 2));

            DsCaseType.CaseTypesRow stored = manager.GetCaseType(id, 2);
            Assert.Equal("Water leak", stored.Name);
            // The returned type row reaches its fields and groups through the data set relations.
            Assert.Equal(new string[] { "Floor", "Street" }, stored.GetCaseTypeFieldsRows().Select(f => f.Name).OrderBy(n => n).ToArray());
            Assert.Equal("Street", stored.GetCaseTypeGroupsRows().Single().GetCaseTypeFieldsRows().Single().Name);
            Assert.Equal(2, manager.GetCaseTypes().CaseTypes.Select("IDCaseType='" + id + "'").Length);
            // ListCaseTypes gives one row for this type, carrying version 2, whereas GetCaseTypes
            // keeps both versions.
            Assert.Equal(2, Convert.ToInt32(manager.ListCaseTypes().Select("IDCaseType='" + id + "'").Single()["VersionNumber"]));

            DsCaseType all = manager.GetCaseTypes();
            // Edits the version 1 row inside the full set and saves the whole set back.
            all.CaseTypes.FindByIDCaseTypeVersionNumber(id, 1)["Name"] = "Water leak v1";
            manager.UpdateCaseTypes(all);
            Assert.Equal("Water leak v1", manager.GetCaseType(id, 1).Name);

            // Deleting one version removes its fields too and leaves the other version intact.
            manager.DeleteCaseTypes(id, 1);
            Assert.Null(manager.GetCaseType(id, 1));
            Assert.Equal("Water leak", manager.GetCaseType(id, 2).Name);
            Assert.Empty(manager.GetCaseTypes().CaseTypeFields.Select("IDCaseType='" + id + "' AND VersionNumber=1"));
            Assert.Equal(2, manager.GetCaseTypes().CaseTypeFields.Select("IDCaseType='" + id + "' AND VersionNumber=2").Length);
        }

        [Fact]
        public void ControlPathIsMadeFromTheStoredNameOrRefusedForAnUnknownType()
        {
            string id = TestDb.Unique("ct");
            manager.CreateCaseType(NewCaseType(id, "Road damage: v.2", 1));
            // The control file name swaps each space for an underscore, the colon for tp and the
            // period for dot, then appends an underscore and the version. So Road damage: v.2 at
            // version 1 gives Road_damagetp_vdot2_1.ascx.
            Assert.Equal("Road_damagetp_vdot2_1.ascx", manager.GetCaseTypeControlPath(id, 1));
            // An unknown version gives ArgumentException instead of a path.
            Assert.Throws<ArgumentException>(() => manager.GetCaseTypeControlPath(id, 9));
        }

        [Fact]
        public void CaseTypeIsImportedFromXmlAndExportedAlone()
        {
            string id = TestDb.Unique("ct"), other = TestDb.Unique("ct");
            int group = NewGroupId();
            // Another type is stored first, so the export must pick out only the requested one.
            manager.CreateCaseType(NewCaseType(other, "Other type", 1));
            // The imported XML uses version 3; Phone is placed in the group, while Urgent has no
            // group and names an enumeration id.
            new CaseTypesManager().ImportCaseType(string.Format(
                "<DsCaseType><CaseTypes><IDCaseType>{0}</IDCaseType><VersionNumber>3</VersionNumber><Name>Imported</Name></CaseTypes>" +
                "<CaseTypeGroups><IDCaseGroup>{1}</IDCaseGroup><IDCaseType>{0}</IDCaseType><VersionNumber>3</VersionNumber><Name>Contact</Name></CaseTypeGroups>" +
                "<CaseTypeFields><IDCaseType>{0}</IDCaseType><VersionNumber>3</VersionNumber><Name>Phone</Name><IDCaseGroup>{1}</IDCaseGroup><NETType>System.String</NETType><NETControlType>1</NETControlType></CaseTypeFields>" +
                "<CaseTypeFields><IDCaseType>{0}</IDCaseType><VersionNumber>3</VersionNumber><Name>Urgent</Name><NETType>System.String</NETType><NETControlType>2</NETControlType><IDCustomEnumeration>4</IDCustomEnumeration></CaseTypeFields>" +
                "</DsCaseType>", id, group));

            DsCaseType.CaseTypesRow imported = manager.GetCaseType(id, 3);
            Assert.Equal("Imported", imported.Name);
            Assert.Equal("Phone", imported.GetCaseTypeGroupsRows().Single().GetCaseTypeFieldsRows().Single().Name);

            DsCaseType exported = new DsCaseType();
            // The exported text is read into a fresh data set so its rows can be counted.
            exported.ReadXml(new System.IO.StringReader(new CaseTypesManager().GetCaseTypeString(id, 3)));
            Assert.Equal(1, exported.CaseTypes.Rows.Count);
            Assert.Equal(id, ((DsCaseType.CaseTypesRow)exported.CaseTypes.Rows[0]).IDCaseType);
            Assert.Equal(new string[] { "Phone", "Urgent" }, exported.CaseTypeFields.Rows.Cast<DsCaseType.CaseTypeFieldsRow>().Select(f => f.Name).OrderBy(n => n).ToArray());
            // The group keeps the id given in the import.
            Assert.Equal(group, ((DsCaseType.CaseTypeGroupsRow)exported.CaseTypeGroups.Rows[0]).IDCaseGroup);
        }
    }
}
