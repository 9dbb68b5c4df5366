/*
 * Applies block rules for one user, domain and channel on top of BlocksDB. Each public call first
 * rejects a None type or blank text. It then opens a fresh ConnectionManager for the domain and
 * runs its queries. Both the connection and the BlocksDB are disposed before it returns. If the
 * connection cannot be opened, the call returns false.
 */
using System;

namespace IMServer.DB
{
    public class BlocksManager : IBlocksManager
    {
        private string _user;
        private string _domain;
        private int _chn;

        public BlocksManager(string who, string domain, int chn)
        {
            _user = who;
            _domain = domain;
            _chn = chn;
        }

        public bool Block(BlockType type, string text, string reason)
        {
            // A null text throws here at Trim. Whitespace-only text such as "  " counts as empty
            // and returns false.
            if (type == BlockType.None || text.Trim().Length == 0) return false;

            bool result = false;

            using (ConnectionManager mngr = new ConnectionManager(_domain))
            {
                if (!mngr.Open())
                    return false;

                using (BlocksDB db = new BlocksDB(_chn, _user, mngr))
                {
                    // Short-circuit: the insert runs only when no matching block exists, so
                    // blocking the same thing twice returns false the second time.
                    result = !db.isblocked(type, text) && db.block(type, text, reason);
                }
            }

            return result;
        }

        public bool UnBlock(BlockType type, string text)
        {
            if (type == BlockType.None || text.Trim().Length == 0) return false;

            bool result = false;

            using (ConnectionManager mngr = new ConnectionManager(_domain))
            {
                if (!mngr.Open())
                    return false;

                using (BlocksDB db = new BlocksDB(_chn, _user, mngr))
                {
                    // The delete runs only when a block exists, so unblocking something that is
                    // not blocked returns false.
                    result = db.isblocked(type, text) && db.unblock(type, text);
                }
            }

            return result;
        }

        public bool IsBlocked(BlockType type, string text)
        {
            if (type == BlockType.None || text.Trim().Length == 0) return false;

            bool result = false;

            using (ConnectionManager mngr = new ConnectionManager(_domain))
            {
                if (!mngr.Open())
                    return false;

                using (BlocksDB db = new BlocksDB(_chn, _user, mngr))
                {
                    result = db.isblocked(type, text);
                }
            }

            return result;
        }
    }
}
