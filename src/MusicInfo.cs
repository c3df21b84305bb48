/*
 * Keeps a static list of songs: templates holds every known song, currentSongs holds the ones
 * picked by name for the active level pack, and current with currentMusicIndex marks the one in
 * use. ChooseNextMusic rebuilds that list from the pack name, then moves the index forward and
 * wraps it. ChooseMusic picks a song by name, or a random one if no name matches. templates must
 * be filled before any selection call.
 */
using UnityEngine;

public class MusicInfo
{
    public static MusicInfo[] templates;

    public static MusicInfo[] currentSongs;
    public static MusicInfo current;

    public static int currentMusicIndex = -1;

    //The actual name of the song as it appears in the resources
    public string  songName;
    
    public string newPaddleHit;
    public string newBallHit;

    public int bpm;


    public static void SelectMusicFromTemplates(string[] songsToSelect)
    {
        currentSongs = new MusicInfo[songsToSelect.Length];
        
        int currentIndex = 0;
        // Matches are stored in templates order, not request order; the break means each template
        // is stored at most once, even if a name repeats in the request.
        for(int i = 0; i < templates.Length; i++)
        {
            for(int j  = 0; j < songsToSelect.Length; j++)
            {
                if(songsToSelect[j] == templates[i].songName)
                {

                    currentSongs[currentIndex] = templates[i];
                    currentIndex++;
                    break;
                }
            }
        }
    }

    public static void ChooseMusic()
    {
        ChooseMusic("");
    }
    public static void ChooseNextMusic()
    {
        switch(Level.currentLevelPackName)
        {
            case "Classics":
                SelectMusicFromTemplates(new string[]{
                    "jn2_SONG01", 
                    "jn2_SONG02", 
                    "jn2_SONG03"
                });
                break;
            case "Originals":
                SelectMusicFromTemplates(new string[]{
                    "jn1_SONG01", 
                    "jn1_SONG02"
                });
                break;
            default:
                SelectMusicFromTemplates(new string[]{
                    "SONG01", 
                    "SONG02", 
                    "SONG03"
                });
                break;
        }
        // The index starts at -1, so the first call lands on 0; with three songs, index 2 becomes
        // 3 and wraps to 0.
        currentMusicIndex++;

        // When both purchase flags are set, every call after the first pins the index to 0, so
        // only the first song plays.
        if(Purchasing.isFreeVersion && currentMusicIndex >= 1 && Purchasing.purchasingModeAddedFeatures)
        {
            currentMusicIndex = 0;
        }
        if(currentMusicIndex >= currentSongs.Length)
        {
            currentMusicIndex = 0;
        }

        current = currentSongs[currentMusicIndex];

    }
    public static void ChooseMusic(string musicToChoose)
    {

        for(int i = 0; i < currentSongs.Length; i++)
        {
            if(currentSongs[i].songName == musicToChoose)
            {
                current = currentSongs[i];
                currentMusicIndex = i;
                return;
            }
        }
        //Play music randomly
        current = Utility.ChooseRandomFromArray(currentSongs);
        // Finding the random pick's position lets a later ChooseNextMusic carry on from that song.
        currentMusicIndex = System.Array.IndexOf(currentSongs, current);
    }
}
