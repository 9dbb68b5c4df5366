/*
 * Stores and reads forum message attachments in the Attachments table, with the file bytes held in
 * a long binary column. Each method builds a command with '?' placeholders through the base class
 * and fills them with SetParameter. OleDb binds parameters by position, not name, so the fill
 * order follows the listed columns first and then the WHERE terms. Every read that returns an
 * attachment also raises its stored download count through IncreaseDownloadCount, which reads the
 * count with GetDonwloadCount and writes it back plus one. Reads map reader columns by index, so a
 * column array and the GetX indexes that follow it must change together.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using Forum.Data;

namespace Forum.DB
{
    class CAttachmentDB : WB.Library.Data.OleDbDomainBase
    {
        public const string TABLE_NAME = "[Attachments]";
        public const string TABLE_FIELD_ATTACHMENTID = "[attachmentid]";
        public const string TABLE_FIELD_FILENAME = "[filename]";
        public const string TABLE_FIELD_FILE = "[file]";
        public const string TABLE_FIELD_FILESIZE = "[filesize]";
        public const string TABLE_FIELD_DOWNLOADCOUNT = "[downloadcount]";
        public const string TABLE_FIELD_MESSAGEID = "[messageid]";

        /// <summary>
        /// Size given to every filename parameter, both when inserting and when looking up by
        /// message and filename.
        /// </summary>
        public const int TABLE_FIELD_SIZE_FILENAME = 254;

        public const OleDbType TABLE_FIELD_TYPE_NUMBER = OleDbType.BigInt;
        public const OleDbType TABLE_FIELD_TYPE_FILENAME = OleDbType.Char;
        public const OleDbType TABLE_FIELD_TYPE_FILE = OleDbType.LongVarBinary;

        /// <summary>
        /// Built on the shared manager exposed by CConnectionManager, the same one the forum and
        /// category classes take.
        /// </summary>
        public CAttachmentDB(CConnectionManager mngr)
            : base(mngr.Manager) { }

        // insert
        public bool Upload(CAttachment attach)
        {
            // This also changes the caller's object, so after Upload its DownloadCount reads 0
            // whatever it held before. The attachment id column is not in the insert list, so
            // AttachmentID is not written.
            attach.DownloadCount = 0;

            OleDbCommand comd = GetInsert(TABLE_NAME, new string[] { TABLE_FIELD_DOWNLOADCOUNT, TABLE_FIELD_FILE, TABLE_FIELD_FILENAME, 
                TABLE_FIELD_FILESIZE, TABLE_FIELD_MESSAGEID });
            // Binding order must match the column array above: count, file, filename, size,
            // message id.
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attach.DownloadCount);
            SetParameter(ref comd, TABLE_FIELD_TYPE_FILE, attach.File);
            SetParameter(ref comd, TABLE_FIELD_TYPE_FILENAME, TABLE_FIELD_SIZE_FILENAME, attach.Filename);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attach.FileSize);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attach.MessageID);
            return ExeCommand(comd);
        }

        public CAttachment GetAttachment(int attachmentID)
        {
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_ATTACHMENTID + "=?", new string[] { TABLE_FIELD_FILE, TABLE_FIELD_ATTACHMENTID,
                TABLE_FIELD_DOWNLOADCOUNT, TABLE_FIELD_FILENAME, TABLE_FIELD_FILESIZE, TABLE_FIELD_MESSAGEID });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attachmentID);
            OleDbDataReader rdr = comd.ExecuteReader();
            CAttachment attach = null;
            if (rdr.Read())
            {
                attach = new CAttachment();
                // Column 0 holds the file bytes. GetValue returns DBNull.Value for a null column,
                // and the cast to byte[] throws on it.
                attach.File = (byte[])rdr.GetValue(0);
                // The id comes from the argument rather than column 1; both hold the same value
                // because the id was the filter.
                attach.AttachmentID = attachmentID;
                attach.DownloadCount = rdr.GetInt32(2);
                attach.Filename = rdr.GetString(3);
                attach.FileSize = rdr.GetInt32(4);
                attach.MessageID = rdr.GetInt32(5);
                // Each successful fetch counts as a download. For id 12 with a stored count of 3,
                // the database ends at 4, while the returned object still shows 3 because it was
                // filled first.
                IncreaseDownloadCount(attachmentID);
            }
            rdr.Close();
            return attach;
        }

        /// <summary>
        /// Looks an attachment up by its message plus filename. If several rows share that pair,
        /// only the first one read is returned and counted.
        /// </summary>
        public CAttachment GetAttachment(int messageID, string filename)
        {
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_MESSAGEID + "=? AND " + TABLE_FIELD_FILENAME + "=?", new string[] { TABLE_FIELD_FILE, TABLE_FIELD_ATTACHMENTID,
                TABLE_FIELD_DOWNLOADCOUNT, TABLE_FIELD_FILENAME, TABLE_FIELD_FILESIZE, TABLE_FIELD_MESSAGEID });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, messageID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_FILENAME, TABLE_FIELD_SIZE_FILENAME, filename);
            OleDbDataReader rdr = comd.ExecuteReader();
            CAttachment attach = null;
            if (rdr.Read())
            {
                attach = new CAttachment();
                attach.File = (byte[])rdr.GetValue(0);
                attach.AttachmentID = rdr.GetInt32(1);
                attach.DownloadCount = rdr.GetInt32(2);
                attach.Filename = rdr.GetString(3);
                attach.FileSize = rdr.GetInt32(4);
                attach.MessageID = rdr.GetInt32(5);
                IncreaseDownloadCount(attach.AttachmentID);
            }
            rdr.Close();
            return attach;
        }

        /// <summary>
        /// Returns every attachment of a message and raises each one's download count as it is
        /// read. Returns null rather than an empty array when the message has none, so callers must
        /// check for null.
        /// </summary>
        public CAttachment[] GetAttachments(int messageID)
        {
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_MESSAGEID + "=?", new string[] { TABLE_FIELD_FILE, TABLE_FIELD_ATTACHMENTID,
                TABLE_FIELD_DOWNLOADCOUNT, TABLE_FIELD_FILENAME, TABLE_FIELD_FILESIZE, TABLE_FIELD_MESSAGEID });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, messageID);
            OleDbDataReader rdr = comd.ExecuteReader();
            List<CAttachment> attaches = new List<CAttachment>();
            while (rdr.Read())
            {
                CAttachment attach = new CAttachment();
                attach.File = (byte[])rdr.GetValue(0);
                attach.AttachmentID = rdr.GetInt32(1);
                attach.DownloadCount = rdr.GetInt32(2);
                attach.Filename = rdr.GetString(3);
                attach.FileSize = rdr.GetInt32(4);
                attach.MessageID = rdr.GetInt32(5);
                attaches.Add(attach);
                // The increment runs inside the read loop, one lookup and one update per row,
                // before this reader is closed.
                IncreaseDownloadCount(attach.AttachmentID);
            }
            rdr.Close();
            if (attaches.Count == 0) return null;
            return attaches.ToArray();
        }

        // check for exist
        public bool Exist(int messageID, string filename)
        {
            // Only the id column is selected because only presence matters; the answer comes from
            // the base Exist overload that takes a command.
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_MESSAGEID + "=? AND " + TABLE_FIELD_FILENAME + "=?", new string[] { TABLE_FIELD_ATTACHMENTID });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, messageID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_FILENAME, TABLE_FIELD_SIZE_FILENAME, filename);
            return Exist(comd);
        }

        public bool Remove(int attachmentID)
        {
            // Deletes by primary key, returning whatever ExeCommand reports.
            OleDbCommand comd = GetDelete(TABLE_NAME, TABLE_FIELD_ATTACHMENTID + "=?");
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attachmentID);
            return ExeCommand(comd);
        }

        public bool Remove(int messageID, string filename)
        {
            // Removes by message and filename instead of by id; every row holding that pair
            // matches the condition.
            OleDbCommand comd = GetDelete(TABLE_NAME, TABLE_FIELD_MESSAGEID + "=? AND " + TABLE_FIELD_FILENAME + "=?");
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, messageID);
            SetParameter(ref comd, TABLE_FIELD_TYPE_FILENAME, TABLE_FIELD_SIZE_FILENAME, filename);
            return ExeCommand(comd);
        }

        // functional function
        int GetDonwloadCount(int attachmentID)
        {
            // Returns -1 when no row has this id. ExecuteScalar gives null for an empty result,
            // and otherwise gives the first column of the first row.
            OleDbCommand comd = GetSelect(TABLE_NAME, TABLE_FIELD_ATTACHMENTID + "=?", new string[] { TABLE_FIELD_DOWNLOADCOUNT });
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attachmentID);
            object obj = comd.ExecuteScalar();
            if (obj != null) return (int)obj;
            return -1;
        }

        bool IncreaseDownloadCount(int attachmentID)
        {
            // A read followed by a separate write. When the id is missing it returns false without
            // issuing the update.
            int downloadCount = GetDonwloadCount(attachmentID);
            if (downloadCount == -1) return false;

            OleDbCommand comd = GetUpdate(TABLE_NAME, TABLE_FIELD_ATTACHMENTID + "=?", new string[] { TABLE_FIELD_DOWNLOADCOUNT });
            // The new count fills the SET placeholder first, then the id fills the WHERE
            // placeholder; for a stored 4 this writes 5.
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, downloadCount + 1);
            SetParameter(ref comd, TABLE_FIELD_TYPE_NUMBER, attachmentID);
            return ExeCommand(comd);
        }
    }
}
