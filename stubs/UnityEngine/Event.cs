// Stand-in for Unity 4's GUI events (Event, EventType), so that the game's editor scripts run here: the host
// sets Event.current while an editor window gets a mouse event.
namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseDrag = 3, Used = 12 }

	public class Event
	{
		public static Event current { get; set; }
		public EventType type;
		public int button;
		public Vector2 mousePosition;
		public bool shift;
		public void Use() { type = EventType.Used; }
	}
}
