/*
 * Immutable question-and-answer pair; the two-argument constructor sets QuestionType to Normaal,
 * and the three-argument one chains to it and then overrides the type.
 */
namespace RefresherCore.Classes
{
    public class Question
    {
        public Question(string question, string answer, QuestionType type) : this(question, answer)
        {
            QuestionType = type;
        }

        public Question(string question, string answer)
        {
            TheQuestion = question;
            Answer = answer;
            QuestionType = QuestionType.Normaal;
        }


        public string TheQuestion { get; private set; }

        public string Answer { get; private set; }

        public QuestionType QuestionType { get; private set; }
    }
}
