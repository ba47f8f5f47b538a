/*
 * Creates new members of T; PoolSO calls Create when none is free.
 */
namespace GarviTec.Core.Factory
{
    public interface IFactory<T>
    {
        T Create();
    }
}
