/*
 * Common base for action payloads; holds a DisplayButton reference.
 */
namespace evbeRo.Items
{
	public class BaseActionType
	{
		public DisplayButton ParentButton { get; set; }
	}
}
