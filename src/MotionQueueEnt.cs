/*
 * Tracks one queued motion's flags and times, and numbers each entry in creation order from a
 * counter shared by all instances.
 */
using live2d;
namespace live2d
{
	public class MotionQueueEnt
	{
		internal AMotion motion;
		internal bool available = true,finished,started;
		internal long startTimeMSec = -1,fadeInStartTimeMSec = -1,endTimeMSec = -1;
		internal static int static_motionQueueEntNo;
		internal int motionQueueEntNo;
		
		internal MotionQueueEnt()
		{
			motionQueueEntNo = static_motionQueueEntNo++;
		}
		
		internal bool IsFinished()
		{
			return finished;
		}
		
		internal void  SetEndTimeAfter(long msec)
		{
			long now = UtSystem.getUserTimeMSec();
			long newEndTimeMSec = now + msec;
			// Only ever moves the end time earlier; -1 means unset, so the first call always sets
			// it. Example: end 5000, now 1000, msec 2000 gives 3000, which replaces it.
			if (endTimeMSec < 0 || newEndTimeMSec < endTimeMSec)
			{
				endTimeMSec = newEndTimeMSec;
			}
		}
	}
}
