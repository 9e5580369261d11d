/*
 * Pairs a neighbouring road node with a float malus for that connection.
 */
namespace Ixmezo
{
  public class RoadConnexion
  {
    public float _connexionMalus;
    public RoadNode _neighbor;
  }
}
