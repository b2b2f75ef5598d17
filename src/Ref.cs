/// <summary>A value boxed in a class so several holders share it (mana shared by actor, data and radial menu).</summary>
public class Ref<T>
{
	public T value;
}
