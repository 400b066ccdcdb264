/*
 * A sequence action identified by number and step, with segment and node values.
 */
namespace evbeRo.Items
{
	public class Sequence:BaseActionType
	{
		public string Name { get; set; }
		public int Number { get; set;}
		public int Step { get; set; }
		public int Segment { get; set; }
		public int Node { get; set; }

		/// <summary>
		/// Number 3 and Step 1 give "Seq: 3 Step: 1".
		/// </summary>
		public override string ToString ()
		{
			return "Seq: " + Number.ToString () +  " Step: " + Step.ToString ();
		}
	}
}
