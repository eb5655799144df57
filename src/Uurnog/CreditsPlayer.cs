/*
 * On spawn, attaches a credits sticker fed by three configured floats; floatC counts as true only
 * when exactly 1.
 */
namespace Uurnog
{
	public class CreditsPlayer : SpawnableBase
	{
		protected override void OnSpawn()
		{
			base.OnSpawn();
			CreditsPlayerSticker.Attach(this, configuration.floatA, configuration.floatB, configuration.floatC == 1f);
		}
	}
}
