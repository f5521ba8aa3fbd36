/*
 * Lists three video host values, plus None for no host.
 */
namespace EvsaVia.Views.Video
{
	public enum VideoProvider
	{
		None,
		Youtube,
		Dailymotion,
		Vimeo,
	}
}
