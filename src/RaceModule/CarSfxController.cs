/*
 * Plays one-shot car sounds as the car passes track events. Init creates its own AudioSource,
 * stores the clips and registers a handler with the movement controller. Each event type then
 * picks a clip by its SfxIndex position.
 */
using UnityEngine;

public class CarSfxController : MonoBehaviour {

    /// <summary>
    /// The order gives each clip's index into sfxClips, so the clip array must follow it; Landing
    /// needs at least six clips.
    /// </summary>
    private enum SfxIndex
    {
        NormalCurve,
        SlowCurve01,
        SlowCurve02,
        FastCurve,
        WaveCurve,
        Landing,
    }

    [SerializeField]
    AudioSource sfxSource;

    [SerializeField]
    AudioClip[] sfxClips;

    public void Init(MoveOnTrack moveControl, AudioClip[] _sfxClips, float volume)
    {
        sfxSource = this.gameObject.AddComponent<AudioSource>();
        sfxSource.volume = volume;
        sfxSource.loop = false;
        sfxClips = _sfxClips;

        // The handler is called with the car index and the event of each track point reached.
        moveControl.AddTrackPointCallback(HandleOnEnterCheckPoint);
    }

    /// <summary>
    /// Only Corner, Wave and Landing play a sound; SlowCurve01, SlowCurve02 and FastCurve are never
    /// picked here.
    /// </summary>
    void HandleOnEnterCheckPoint(int carIdx, LaneEventData eventData)
    {
        switch (eventData.type)
        {
            case LaneEventType.Straight:
                break;

            case LaneEventType.Corner:
                PlayCarSFX((int)SfxIndex.NormalCurve);
                break;

            case LaneEventType.Uphill:
                break;

            case LaneEventType.Downhill:
                break;

            case LaneEventType.EndHill:
                break;

            case LaneEventType.Wave:
                PlayCarSFX((int)SfxIndex.WaveCurve);
                break;

            case LaneEventType.Jump:
                break;

            case LaneEventType.Landing:
                PlayCarSFX((int)SfxIndex.Landing);
                break;

            case LaneEventType.OffTrack:
                break;

            case LaneEventType.LapEnd:
                break;

            case LaneEventType.Goal:
                break;

            default:
                break;
        }
    }

    private void PlayCarSFX(int idx)
    {
        // Assigning the clip and calling Play restarts the source, cutting off any sound still
        // playing.
        sfxSource.clip = sfxClips[idx];
        sfxSource.Play();
    }
}
