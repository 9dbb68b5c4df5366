/*
 * One offline message as filled by OfflineMessageDB. MsgID is a long, but the reader supplies a
 * 32-bit id.
 */
using System;

namespace IMServer
{
    public class OfflineMessage
    {
        public string From;
        public string To;
        public string Message;
        public long MsgID;
        public DateTime Date;
        public bool Read;
    }
}
