/*
 * Defines three result states: unchanged, modified, or removed.
 */
namespace CADExtras
{
	public enum CADShapeManipulatorStatus
	{
		Unchanged,
		Modified,
		Removed
	}
}
