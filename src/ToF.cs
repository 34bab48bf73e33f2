public enum Difficulty { Easy, Medium, Hard, Bonus }

/// <summary>
/// One true-or-false question, with the fact shown after a wrong answer.
/// </summary>
public class ToF {
	public string Question;
	public bool IsTrue;
	public string Fact;
	public Difficulty Difficulty;
}
