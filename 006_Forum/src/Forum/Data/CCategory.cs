/*
 * Data holder for a forum category.
 */
namespace Forum.Data
{
	public class CCategory
	{
		// CategoryID is the index of the category
		public int CategoryID = -1;
		public string Name;
		public string Description;
        
		/// <summary>
		/// Only the three-argument constructor sets CategoryID; the other constructors keep the
		/// initial -1.
		/// </summary>
		public CCategory(string name)
		{
			Name = name;
		}

		public CCategory(string name, string desc)
		{
			Name = name;
			Description = desc;
		}
        
		public CCategory(int id, string name, string desc)
		{
			CategoryID = id;
			Name = name;
			Description = desc;
		}
        
		public CCategory()
		{}
	}
}
