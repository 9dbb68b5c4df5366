/*
 * Gives domain-scoped access to profile questions of several answer types and to the items of list
 * questions. Each method opens a fresh ProfileConnectionManager, wraps it in a ProfileQuestionDB,
 * issues one or two calls and disposes both before returning; a failed Open yields false or null.
 * Create and Update take an untyped object and route it to the typed DB overload matching its
 * runtime class. Delete also removes a list question's items, and GetItemsOf picks between
 * priority and alphabetical ordering. The typed getters narrow the DB's object results to one
 * question class.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Profile.DAL.Data;

namespace Profile.DAL.Manager
{
    public class ProfileQuestionManager
    {
        /// <summary>
        /// Only state held by the manager; every call builds its connection from it.
        /// </summary>
        private string _domain;

        public ProfileQuestionManager(string domain)
        {
            _domain = domain;
        }

        public string Domain
        {
            get { return _domain; }
        }
        /// <summary>
        /// Dispatches on the exact runtime type compared with ==, so a class derived from one of
        /// these types does not match and the call returns false without writing. objQuestion must
        /// be non-null, because GetType is read before any connection exists.
        /// </summary>
        public bool Create(object objQuestion)
        {
            Type type = objQuestion.GetType();
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if(!mgr.Open())
                        return false;
                    if (type == typeof(QuestionDateTime))
                    {
                        return db.Create(objQuestion as QuestionDateTime);
                    }
                    else if (type == typeof(QuestionList))
                    {
                        return db.Create(objQuestion as QuestionList);
                    }
                    else if (type == typeof(QuestionNumber))
                    {
                        return db.Create(objQuestion as QuestionNumber);
                    }
                    else if (type == typeof(QuestionObject))
                    {
                        return db.Create(objQuestion as QuestionObject);
                    }
                    else if (type == typeof(QuestionText))
                    {
                        return db.Create(objQuestion as QuestionText);
                    }
                    else if (type == typeof(QuestionYesNo))
                    {
                        return db.Create(objQuestion as QuestionYesNo);
                    }
                    else if (type == typeof(QuestionListItem))
                    {
                        // List items share this entry point but are stored through CreateItem, the
                        // only branch that does not go to a Create overload.
                        return db.CreateItem(objQuestion as QuestionListItem);
                    }
                    else
                        return false;
                }
            }
        }
        /// <summary>
        /// Mirrors Create with the same exact-type dispatch. QuestionListItem is routed to
        /// UpdateItem, and any other type is answered with false after the connection has already
        /// been opened.
        /// </summary>
        public bool Update(object objQuestion)
        {
            Type type = objQuestion.GetType();
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    if (type == typeof(QuestionDateTime))
                    {
                        return db.Update(objQuestion as QuestionDateTime);
                    }
                    else if (type == typeof(QuestionList))
                    {
                        return db.Update(objQuestion as QuestionList);
                    }
                    else if (type == typeof(QuestionNumber))
                    {
                        return db.Update(objQuestion as QuestionNumber);
                    }
                    else if (type == typeof(QuestionObject))
                    {
                        return db.Update(objQuestion as QuestionObject);
                    }
                    else if (type == typeof(QuestionText))
                    {
                        return db.Update(objQuestion as QuestionText);
                    }
                    else if (type == typeof(QuestionYesNo))
                    {
                        return db.Update(objQuestion as QuestionYesNo);
                    }
                    else if (type == typeof(QuestionListItem))
                    {
                        return db.UpdateItem(objQuestion as QuestionListItem);
                    }
                    else
                        return false;
                }
            }
        }
        /// <summary>
        /// Deletes the question of the given type and index. For QAType.List, the items are then
        /// removed with DeleteItemAll using the same index as the list. Because &amp;&amp;
        /// short-circuits, a failed question delete leaves the items alone and returns false. Other
        /// types skip the item step, so their result is just the Delete result.
        /// </summary>
        public bool Delete(QAType type, int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.Delete(type, index) && (type != QAType.List || db.DeleteItemAll(index));
                }
            }
        }

        /// <summary>
        /// Changes the ordering value of one list item, which GetItemsOf sorts on. Once any item of
        /// a list has a non-zero priority, that list stops being sorted alphabetically.
        /// </summary>
        public bool UpdateItemPriority(int index, int priority)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.UpdateItemPriority(index, priority);
                }
            }
        }

        /// <summary>
        /// Forwards a single-item delete by the item's index; compare Delete, which clears every
        /// item of a list question.
        /// </summary>
        public bool DeleteItem(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return false;
                    return db.DeleteItem(index);
                }
            }
        }

        /// <summary>
        /// Returns one list item, or null when the connection fails; no sorting applies here.
        /// </summary>
        public QuestionListItem GetItem(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetItem(index);
                }
            }
        }

        /// <summary>
        /// Returns the items of list question listIndex, or null if the connection fails. When
        /// every item has priority 0, they are ordered by their Item text; otherwise they are
        /// ordered by descending Priority. Example: priorities {0, 0, 0} sort alphabetically, while
        /// {0, 3, 1} sort as 3, 1, 0 and their text is ignored.
        /// </summary>
        public QuestionListItem[] GetItemsOf(int listIndex)
        {
            QuestionListItem[] res = null;
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    res = db.GetItemsOf(listIndex);
                    // res is sorted in place and returned, so the caller receives the same array
                    // the DB layer produced, now reordered.
                    if (needsAlphabeticSort(res))
                    {
                        Array.Sort(res, new QuestionListItemSortAlpha());
                    }
                    else
                    {
                        Array.Sort(res, new QuestionListItemSort());
                    }
                    return res;
                }
            }
        }


        /// <summary>
        /// True when no item has a non-zero priority, which includes an empty array. A single
        /// non-zero priority switches the whole list to priority order.
        /// </summary>
        private bool needsAlphabeticSort(QuestionListItem[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Priority != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Descending priority: Compare returns item2.Priority - item1.Priority, which is positive
        /// when the second item ranks higher and moves it ahead. Array.Sort gives equal priorities
        /// no guaranteed order.
        /// </summary>
        public class QuestionListItemSort : IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                QuestionListItem item1 = x as QuestionListItem;
                QuestionListItem item2 = y as QuestionListItem;
                return item2.Priority - item1.Priority;
            }

            #endregion
        }

        /// <summary>
        /// Ascending by Item text, using string.Compare with the current culture's rules; used only
        /// when all priorities are zero.
        /// </summary>
        public class QuestionListItemSortAlpha : IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                QuestionListItem item1 = x as QuestionListItem;
                QuestionListItem item2 = y as QuestionListItem;
                return string.Compare(item1.Item, item2.Item);
            }

            #endregion
        }

        /// <summary>
        /// Returns every question of the type as plain objects, exactly as the DB layer produces
        /// them; the typed list getters below build on this call.
        /// </summary>
        public object[] GetQuestion(QAType type)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(type);
                }
            }
        }

        /// <summary>
        /// Fetches one question by type and index. A result that is not a QuestionBase comes back
        /// as null, as does a failed Open.
        /// </summary>
        public QuestionBase GetQuestion(QAType type, int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(type, index) as QuestionBase;
                }
            }
        }

        /// <summary>
        /// The single-item typed getters pass a fixed QAType and cast with as, returning null when
        /// the stored object is of another class.
        /// </summary>
        public QuestionDateTime GetDateTime(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(QAType.DateTime, index) as QuestionDateTime;
                }
            }
        }

        /// <summary>
        /// The typed list getters copy each element with an as cast. An element of a different
        /// class therefore becomes a null entry rather than being skipped, and the array keeps the
        /// DB's order and length.
        /// </summary>
        public QuestionDateTime[] GetDateTime()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    object[] ret = db.GetQuestion(QAType.DateTime);
                    List<QuestionDateTime> res = new List<QuestionDateTime>();
                    for (int i = 0; i < ret.Length; i++)
                        res.Add(ret[i] as QuestionDateTime);
                    return res.ToArray();
                }
            }
        }

        public QuestionList GetList(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(QAType.List, index) as QuestionList;
                }
            }
        }

        public QuestionList[] GetList()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    object[] ret = db.GetQuestion(QAType.List);
                    List<QuestionList> res = new List<QuestionList>();
                    for (int i = 0; i < ret.Length; i++)
                        res.Add(ret[i] as QuestionList);
                    return res.ToArray();
                }
            }
        }

        public QuestionNumber GetNumber(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(QAType.Number, index) as QuestionNumber;
                }
            }
        }

        public QuestionNumber[] GetNumber()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    object[] ret = db.GetQuestion(QAType.Number);
                    List<QuestionNumber> res = new List<QuestionNumber>();
                    for (int i = 0; i < ret.Length; i++)
                        res.Add(ret[i] as QuestionNumber);
                    return res.ToArray();
                }
            }
        }

        public QuestionObject GetObject(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(QAType.Object, index) as QuestionObject;
                }
            }
        }

        public QuestionObject[] GetObject()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    object[] ret = db.GetQuestion(QAType.Object);
                    List<QuestionObject> res = new List<QuestionObject>();
                    for (int i = 0; i < ret.Length; i++)
                        res.Add(ret[i] as QuestionObject);
                    return res.ToArray();
                }
            }
        }

        public QuestionText GetText(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(QAType.Text, index) as QuestionText;
                }
            }
        }

        public QuestionText[] GetText()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    object[] ret = db.GetQuestion(QAType.Text);
                    List<QuestionText> res = new List<QuestionText>();
                    for (int i = 0; i < ret.Length; i++)
                        res.Add(ret[i] as QuestionText);
                    return res.ToArray();
                }
            }
        }

        public QuestionYesNo GetYesNo(int index)
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    return db.GetQuestion(QAType.YesNo, index) as QuestionYesNo;
                }
            }
        }

        public QuestionYesNo[] GetYesNo()
        {
            using (ProfileConnectionManager mgr = new ProfileConnectionManager(_domain))
            {
                using (ProfileQuestionDB db = new ProfileQuestionDB(mgr))
                {
                    if (!mgr.Open())
                        return null;
                    object[] ret = db.GetQuestion(QAType.YesNo);
                    List<QuestionYesNo> res = new List<QuestionYesNo>();
                    for (int i = 0; i < ret.Length; i++)
                        res.Add(ret[i] as QuestionYesNo);
                    return res.ToArray();
                }
            }
        }
    }
}
