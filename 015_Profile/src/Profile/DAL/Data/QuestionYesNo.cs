
/*
 * A question subtype whose Type is QAType.YesNo, with names for the Question_YesNo table. Both
 * constructors pass their arguments straight to QuestionBase.
 */
namespace Profile.DAL.Data
{
	public class QuestionYesNo : QuestionBase
	{
		#region DB-Definitions
		public const string TABLE_NAME = "[Question_YesNo]";
		public const string TABLE_FIELD_ID = "[id]";
		public const string TABLE_FIELD_QUESTION = "[question]";
		public const string TABLE_FIELD_OBLIGATORY = "[obligatory]";
		public const string TABLE_FIELD_SUBCATEGORY = "[title]";
		#endregion

		/// <summary>
		/// There is no question-only overload here, so the obligatory flag must always be given.
		/// </summary>
		public QuestionYesNo(string question, bool obligatory)
			: base (question, obligatory)
		{}

		public QuestionYesNo(int id, string question, bool obligatory)
			: base (id, question, obligatory)
		{}

		public QAType Type
		{
			get { return QAType.YesNo; }
		}
	}
}
