// Stand-in for CielaSpike Thread Ninja's TaskState: where a Task is in its run.
namespace CielaSpike
{
	public enum TaskState
	{
		Running,
		Done,
		Error
	}
}
