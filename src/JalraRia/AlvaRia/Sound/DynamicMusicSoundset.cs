/*
 * Holds, for one play scene, the battle and cooldown clip lists and hands out clips from each in
 * shuffled order. A list of indices is built once, shuffled, and walked one step per request; when
 * the walk passes the end it is reshuffled and restarts at index 0.
 */
using System.Collections.Generic;

namespace JalraRia.AlvaRia.Sound {
  [System.Serializable]
  public class DynamicMusicSoundSet {
    public NetworkController.PlayScene Scene;
    public List<SoundId> audioClipPathsBattleMusic = new List<SoundId>();
    public List<SoundId> audioClipPathsCoolDownMusic = new List<SoundId>();

    private int playlistIndexBattleMusic;
    private int playlistIndexCoolDownMusic;

    /// <summary>
    /// Indices into the matching audioClipPaths list; the list is filled only while empty, so later
    /// shuffles reorder the same indices.
    /// </summary>
    private List<int> playlistBattleMusic = new List<int>();
    private List<int> playlistCooldownMusic = new List<int>();

    public void ShuffleBattleMusicPlaylist() {
      playlistIndexBattleMusic = 0;
      if (playlistBattleMusic.Count == 0) {
        for (int i = 0; i < audioClipPathsBattleMusic.Count; i++) {
          playlistBattleMusic.Add(i);
        }
      }
      Helpers.Shuffle(playlistBattleMusic);
    }

    public void ShuffleCooldownMusicPlaylist() {
      playlistIndexCoolDownMusic = 0;
      if (playlistCooldownMusic.Count == 0) {
        for (int i = 0; i < audioClipPathsCoolDownMusic.Count; i++) {
          playlistCooldownMusic.Add(i);
        }
      }
      Helpers.Shuffle(playlistCooldownMusic);
    }

    public SoundId GetNextRandomBattleMusicSoundId() {
      // The counter starts at 0, so the first call on a fresh set increments to 1, finds the
      // playlist empty and builds it, leaving index 0. With three clips, later calls use 1 and 2,
      // and the next one reaches 3 and triggers a reshuffle back to 0.
      playlistIndexBattleMusic++;
      if (playlistIndexBattleMusic >= audioClipPathsBattleMusic.Count || playlistBattleMusic.Count == 0) {
        ShuffleBattleMusicPlaylist();
      }
      return audioClipPathsBattleMusic[playlistBattleMusic[playlistIndexBattleMusic]];
    }

    public SoundId GetNextRandomCoolDownMusicSoundId() {
      // Same stepping and reshuffle rule as the battle list, applied to the cooldown clips.
      playlistIndexCoolDownMusic++;
      if (playlistIndexCoolDownMusic >= audioClipPathsCoolDownMusic.Count || playlistCooldownMusic.Count == 0) {
        ShuffleCooldownMusicPlaylist();
      }
      
      return audioClipPathsCoolDownMusic[playlistCooldownMusic[playlistIndexCoolDownMusic]];
    }
  }
}
