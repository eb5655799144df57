/*
 * On spawn, attaches a message sticker fed by the configured string and four configured floats.
 */
namespace Uurnog
{
	public class Message : SpawnableBase
	{
		protected override void OnSpawn()
		{
			base.OnSpawn();
			MessageSticker.Attach(this, configuration.stringA, configuration.floatA, configuration.floatB, configuration.floatC, configuration.floatD);
		}
	}
}
