/*
 * Fieldless UI game event; handlers need nothing but its type.
 */
namespace Ixmezo.Events.Ui {
	public class DecreaseUiLayerIndex : GameEvent { }
}
