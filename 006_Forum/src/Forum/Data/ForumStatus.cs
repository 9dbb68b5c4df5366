using System;

namespace Forum.Data
{
	/// <summary>
	/// Summary description for ForumStatus.
	/// </summary>
    [Flags] 
    public enum ForumStatus
    {
        /// <summary>
        /// Bit values, so a forum can be both frozen and sticky (3).
        /// </summary>
        Freeze = 1,
        Stick = 2
    }

}
