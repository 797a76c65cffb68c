/*
 * Generic handler that receives one event of type T and takes no model argument.
 */
namespace ItemComponentInternals
{
	public interface IEventHandler<T>
	{
		void Handle(T evt);
	}
}
