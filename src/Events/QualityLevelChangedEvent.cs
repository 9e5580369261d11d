/*
 * Empty game event; carries no data beyond its own type.
 */
namespace Ixmezo.Events {
	public class QualityLevelChangedEvent : GameEvent {}
}
