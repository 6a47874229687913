/*
 * Builds empty DataTable schemas for users, fingerprints and log records; callers fill the rows. A
 * user row nests whole tables for fingers, faces and palms.
 */
using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public static DataTable GenerateUserInformationTable()
        {
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("EnrollNumber", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(string));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("RFIDCardNumber", typeof(string));
            // Each cell holds a DataTable of its own, which readers cast back, as the example does
            // to count fingers.
            table.Columns.Add("FingerPrints", typeof(DataTable));
            table.Columns.Add("HasAccess", typeof(bool));
            table.Columns.Add("CustomID", typeof(int));
            table.Columns.Add("Faces", typeof(DataTable));
            table.Columns.Add("Palms", typeof(DataTable));
            return table;
        }

        public static DataTable GenerateFingerTable()
        {
            DataTable table = new DataTable("Finger");
            table.Columns.Add("FingerIndex", typeof(int));
            // A template is kept both as text and as raw bytes, along with its length.
            table.Columns.Add("Template", typeof(string));
            table.Columns.Add("TemplateLength", typeof(int));
            table.Columns.Add("TemplateBytes", typeof(byte[]));
            return table;
        }

        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            // EnrollNumber is text here but an int in the user table, so matching log rows to
            // users needs a conversion.
            table.Columns.Add("EnrollNumber", typeof(string));
            table.Columns.Add("VerifyMode", typeof(int));
            table.Columns.Add("InOutMode", typeof(int));
            table.Columns.Add("WorkCode", typeof(int));
            table.Columns.Add("DateTime", typeof(DateTime));
            table.Columns.Add("RFIDCardNumber", typeof(string));
            table.Columns.Add("TnaEvent", typeof(int));
            return table;
        }
    }
}
