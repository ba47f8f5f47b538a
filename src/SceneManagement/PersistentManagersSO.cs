/*
 * A scene description for the persistent-managers scene; unlike its siblings, it has no
 * create-menu entry.
 */
namespace GarviTec.Core.SceneManagement
{
    public class PersistentManagersSO : GameSceneSO
    {
    }
}
