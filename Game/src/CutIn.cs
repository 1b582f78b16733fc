/*
 * Plays a short goal-start animation for one goal. FireCutIn sets the background color and
 * portrait from the player's pack, activates the object and requests a slowed timescale. Update
 * then slides the portrait across by unscaled real time. Once Duration has elapsed, Update
 * withdraws the request and deactivates the object. Start stores the original particle and
 * container transforms before hiding the object, and every mirroring step is computed from those
 * originals. Even goal ids flip horizontally, and ids 3 and 4 use the bottom layout.
 */
using System.Collections.Generic;
using UnityEngine;

// Requirements:
// * Has some form of animation that will play at the start of the hockey match.
public class CutIn : MonoBehaviour
{
    /// <summary>
    /// The list is static, so it outlives scenes. Only the removal in OnDestroy keeps it limited to
    /// live instances.
    /// </summary>
    public static List<CutIn> AllInCurrentScene = new List<CutIn>(4);

    [Range(1, 4)]
    public int GoalId = 1;
    [Range(0, 5)]
    public float Duration = 1.2f;
    [Range(0, 1)]
    public float CutInTimescale = 0.15f;

    public AnimationCurve PortraitMotion;
    public float PortraitStartX = -14;
    public float PortraitEndX = 14;

    float time;
    float prevRealtime;
    SpriteRenderer background;
    Transform portraitContainer;
    SpriteRenderer portrait;
    ParticleSystem starParticles;
    ParticleSystem edgeParticles;
    static readonly float EvenParticleRotationOffset = 180;
    static readonly Vector3 BottomParticlePositionOffset = new Vector3(11.21f, 7.31f, 0);
    static readonly Vector3 BottomPortraitContainerPositionOffset = new Vector3(0, 1.75f, 0);
    float starOriginalRotation;
    Vector3 starOriginalPosition;
    float edgeOriginalRotation;
    Vector3 edgeOriginalPosition;
    Vector3 portraitContainerOriginalPosition;
    Vector3 portraitContainerOriginalScale;

    void Awake()
    {
        AllInCurrentScene.Add(this);
        background = transform.Find("Background").GetComponent<SpriteRenderer>();
        portraitContainer = transform.Find("PortraitContainer");
        portrait = transform.Find("PortraitContainer/Portrait").GetComponent<SpriteRenderer>();
        starParticles = transform.Find("StarParticles").GetComponent<ParticleSystem>();
        edgeParticles = transform.Find("EdgeParticles").GetComponent<ParticleSystem>();
    }

    private void OnDestroy()
    {
        AllInCurrentScene.Remove(this);
    }

    void Start()
    {
        starOriginalRotation = starParticles.transform.localEulerAngles.z;
        starOriginalPosition = starParticles.transform.localPosition;
        edgeOriginalRotation = edgeParticles.transform.localEulerAngles.z;
        edgeOriginalPosition = edgeParticles.transform.localPosition;
        portraitContainerOriginalPosition = portraitContainer.localPosition;
        portraitContainerOriginalScale = portraitContainer.localScale;
        gameObject.SetActive(false);
    }

    public void FireCutIn(int playerId)
    {
        var playerColor = Manager<PlayerManager>.Inst[playerId].Color;
        var characterPack = Manager<CharacterManager>.Inst[Manager<PlayerManager>.Inst[playerId].Character];
        background.color = playerColor.withAlpha(background.color.a);
        portrait.sprite = characterPack.ResultsPortrait;
        // CutInOffsets is indexed by GoalId - 1, so the pack needs an entry for each goal id from
        // 1 to 4.
        portrait.transform.localPosition = characterPack.CutInOffsets[GoalId - 1].to3(portrait.transform.localPosition.z);
        edgeParticles.setColor(playerColor.withAlpha(edgeParticles.main.startColor.color.a));
        gameObject.SetActive(true);
        time = 0;
        // Resetting this baseline makes the first Update delta measure from the firing, not from
        // whenever the object was last active.
        prevRealtime = Time.realtimeSinceStartup;
        // The request is keyed by this instance, and Update's else branch removes it by the same
        // key.
        Manager<TimeManager>.Inst.TimescaleRequests.Add(this, CutInTimescale, 0);
    }

    public void StopCutIn()
    {
        // Setting time to Duration sends Update straight to its else branch, which drops the
        // timescale request and hides the object immediately.
        time = Duration;
        Update();  // Otherwise, we'll be in a bad state until the next frame..
    }

    void Update()
    {
        // These writes repeat every frame but do not accumulate. The rotation is rebuilt from the
        // stored original plus 180, and withX(-1) sets an absolute value.
        if (GoalId % 2 == 0)
        {
            starParticles.transform.localRotation = Quaternion.Euler(0f, 0f, starOriginalRotation + EvenParticleRotationOffset);
            edgeParticles.transform.localRotation = Quaternion.Euler(0f, 0f, edgeOriginalRotation + EvenParticleRotationOffset);
            portrait.transform.localScale = portrait.transform.localScale.withX(-1);
        }
        if (GoalId > 2)
        {
            // Offsets are added to the stored originals rather than to the current position, so
            // applying them again each frame causes no drift.
            starParticles.transform.localPosition = starOriginalPosition + BottomParticlePositionOffset;
            edgeParticles.transform.localPosition = edgeOriginalPosition + BottomParticlePositionOffset;
            portraitContainer.transform.localPosition = portraitContainerOriginalPosition + BottomPortraitContainerPositionOffset;
            portraitContainer.transform.localScale = portraitContainerOriginalScale.scaledWith(new Vector3(-1, 1, 1));

            // Prevent motion from switching up/down at the bottom goals.
            portrait.transform.localRotation = Quaternion.Euler(0f, 0f, portraitContainer.localEulerAngles.z);
            portrait.transform.localScale = portrait.transform.localScale.withY(-1);
        }
        if (time < Duration)
        {
            // Real time is used because the game timescale is lowered to CutInTimescale. With
            // scaled time, a 1.2 s cut-in at 0.15 would last about 8 s.
            var deltaTime = Time.realtimeSinceStartup - prevRealtime;
            prevRealtime = Time.realtimeSinceStartup;
            // While the timescale is 0 the baseline still advances but time does not, so a pause
            // freezes the slide without a jump when play resumes.
            if (Manager<TimeManager>.Inst.CurrentTimescale != 0)
            {
                time += deltaTime;
                // Progress is time/Duration passed through the curve and then lerped between the X
                // bounds. For example, time 0.6 with Duration 1.2 evaluates the curve at 0.5.
                portrait.transform.localPosition = portrait.transform.localPosition.withX(
                    Mathf.Lerp(PortraitStartX, PortraitEndX, PortraitMotion.Evaluate(time / Duration)));
            }
        }
        else
        {
            Manager<TimeManager>.Inst.TimescaleRequests.Remove(this);
            gameObject.SetActive(false);
        }
    }
}
