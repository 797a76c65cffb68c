/*
 * Handles one command of type T against an IItemModel.
 */
namespace ItemComponentInternals
{
	public interface ICommandHandler<T>
	{
		void Handle(IItemModel model, T cmd);
	}
}
