/*
 * Records, removes and looks up block entries in the Blocks table for one channel and one acting
 * user, both fixed at construction. Each method builds a parameterized command through the
 * OleDbDomainBase helpers, on the connection taken from the ConnectionManager, then binds its
 * values and runs it. OleDb binds parameters by position, so each SetParameter sequence follows
 * the column order given to the command builder. BlocksManager pairs isblocked with block or
 * unblock, so a row is added only when absent and deleted only when present.
 */
using System;
using System.Data.OleDb;
using WB.Library.Data;

namespace IMServer.DB
{
    public class BlocksDB : OleDbDomainBase
    {
        private string _userid;
        private int _chn;

        public BlocksDB(int chn, string who, ConnectionManager mngr)
            : base(mngr.Manager)
        {
            _userid = who;
            _chn = chn;
        }

        /// <summary>
        /// Inserts one row stamped with the current local time. The reason is bound with a size of
        /// 255, while the acting user and the blocked text use the schema size of 50.
        /// </summary>
        public bool block(BlockType type, string text, string reason)
        {
            OleDbCommand com = base.GetInsert(TableSchema_Blocks.TABLE_NAME, new string[] {
                TableSchema_Blocks.TABLE_FIELD_CHANNEL,
                TableSchema_Blocks.TABLE_FIELD_TYPE,
                TableSchema_Blocks.TABLE_FIELD_DATETIME,
                TableSchema_Blocks.TABLE_FIELD_REASON,
                TableSchema_Blocks.TABLE_FIELD_WHO,
                TableSchema_Blocks.TABLE_FIELD_FIELD});

            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_CHANNEL, _chn);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_TYPE, (int)type);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_DATETIME, DateTime.Now);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_REASON, 255, reason);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_WHO, TableSchema_Blocks.TABLE_FIELD_SIZE, _userid);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_FIELD, TableSchema_Blocks.TABLE_FIELD_SIZE, text);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Deletes rows that match type, channel and text. The user who created the block is not
        /// part of the match, so the row is removed whoever created it.
        /// </summary>
        public bool unblock(BlockType type, string text)
        {
            string where = base.GetWhere("AND", new string[] { TableSchema_Blocks.TABLE_FIELD_TYPE,  TableSchema_Blocks.TABLE_FIELD_CHANNEL, TableSchema_Blocks.TABLE_FIELD_FIELD });
            OleDbCommand com = base.GetDelete(TableSchema_Blocks.TABLE_NAME, where);

            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_TYPE, (int)type);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_CHANNEL, _chn);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_FIELD, TableSchema_Blocks.TABLE_FIELD_SIZE, text);

            return base.ExeCommand(com);
        }

        /// <summary>
        /// Selects only the channel column because the row contents are not needed. The outcome
        /// comes from the base Exist check, run on the same three-column filter that unblock uses.
        /// </summary>
        public bool isblocked(BlockType type, string text)
        {
            string where = base.GetWhere("AND", new string[] { TableSchema_Blocks.TABLE_FIELD_TYPE, TableSchema_Blocks.TABLE_FIELD_CHANNEL, TableSchema_Blocks.TABLE_FIELD_FIELD });
            OleDbCommand com = base.GetSelect(TableSchema_Blocks.TABLE_NAME, where,
                new string[] { TableSchema_Blocks.TABLE_FIELD_CHANNEL });

            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_TYPE, (int)type);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_CHANNEL, _chn);
            base.SetParameter(ref com, TableSchema_Blocks.TABLE_FIELD_TYPE_FIELD, TableSchema_Blocks.TABLE_FIELD_SIZE, text);

            return base.Exist(com);
        }
    }
}
