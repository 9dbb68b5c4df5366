using System;
using System.Collections.Generic;

namespace Profile.DAL
{
    /// <summary>
    /// Identifies the question and answer
    /// </summary>
    public enum QAType
    {
        /// <summary>
        /// The question for the date and time
        /// </summary>
        DateTime,
        /// <summary>
        /// The question from the option list
        /// </summary>
        List,
        /// <summary>
        /// The question for the numbers
        /// </summary>
        Number,
        /// <summary>
        /// The question by the data object such as picture, video and audio
        /// </summary>
        Object,
        /// <summary>
        /// The question for the text
        /// </summary>
        Text,
        /// <summary>
        /// The question for the yes or no answers
        /// </summary>
        YesNo,
    };
    /// <summary>
    /// Identifiers of the type of the user's answers (used in seaching)
    /// </summary>
    [Flags]
    public enum TextType
    {
        /// <summary>
        /// Flag values are powers of two so they can combine, for example Text | Number is 3.
        /// QAType above uses implicit values 0 to 5 in declaration order, so reordering it changes
        /// stored type numbers.
        /// </summary>
        None = 0,
        /// <summary>
        /// Plain text
        /// </summary>
        Text = 1,
        /// <summary>
        /// Number
        /// </summary>
        Number = 2,
        /// <summary>
        /// Specail characters: Punctuations, marks and etc.
        /// </summary>
        Symbole = 4
    };
}
