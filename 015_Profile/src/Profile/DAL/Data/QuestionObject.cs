
/*
 * A question subtype whose Type is QAType.Object. Its three constructors pass their arguments
 * unchanged to QuestionBase, and it carries bracket-quoted names for the Question_Object table.
 */
namespace Profile.DAL.Data
{
	public class QuestionObject : QuestionBase
	{
		#region DB-Definitions
		public const string TABLE_NAME = "[Question_Object]";
		public const string TABLE_FIELD_ID = "[id]";
		public const string TABLE_FIELD_QUESTION = "[question]";
		public const string TABLE_FIELD_OBLIGATORY = "[obligatory]";
		/// <summary>
		/// The subcategory constant maps to a column named title.
		/// </summary>
		public const string TABLE_FIELD_SUBCATEGORY = "[title]";
		#endregion

		public QuestionObject(string question)
			: base(question)
		{}

		/// <summary>
		/// The only overload that takes an id.
		/// </summary>
		public QuestionObject(int id, string question, bool obligatory)
			: base (id, question, obligatory)
		{}

		public QuestionObject(string question, bool obligatory)
			: base (question, obligatory)
		{}

		public QAType Type
		{
			get { return QAType.Object; }
		}
	}
}
