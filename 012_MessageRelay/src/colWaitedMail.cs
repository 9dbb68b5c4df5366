/*
 * Holds WaitedMail entries in a CollectionBase list that silently ignores a mail whose File path
 * is already present; removal and indexing go straight to the underlying list.
 */
using System;
using System.Collections;
using WB.Library.Mime;
using System.IO;
using WB.Library;

namespace MessageRelay
{
    public class colWaitedMail : CollectionBase
	{
		public virtual void Add(WaitedMail mail)
		{
			bool bFound = false;
			for (int i=0;i<List.Count;i++)
			{
				if (this[i].File == mail.File)
				{
					bFound = true;
					break;
				}
			}
			if (!bFound)
				List.Add(mail);
		}

		public virtual void RemoveAt(int index)
		{
			List.RemoveAt(index);
		}
		public virtual void Remove(object mail)
		{
			List.Remove(mail);
		}
		public virtual WaitedMail this[int Index]
		{
			get
			{
				return (WaitedMail)(List[Index]);
			}
		}
	}
}
