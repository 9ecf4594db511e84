/*
 * Platform hooks taking an image file path, a PlayData, and elapsed and total times in
 * milliseconds.
 */
using PelriMex.data;

namespace PelriMex.native
{
	public interface IIntent
	{
		void StartImage(string filePath);

		void SetPlayData(PlayData playData);

		void SetElapsedPlaybackTime(long milliSeconds, long duration);
	}
}
