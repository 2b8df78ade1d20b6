/*
 * Moves one player's snowball around the arena and decides how its life ends in a round. The
 * heading is set by SetDir and its turn wrappers, or steered toward networked positions by SetPos.
 * Update then turns, advances and clamps the player inside RoomMgr's arena rect, adding the
 * distance covered to score, which drives scoreScale and so the foot circle and the Snowball's
 * size. Snowball's trigger callbacks feed the collision methods, which pick a loser and call
 * GameDie. Update does nothing until GameRelive sets run and RoomMgr reports a game in progress;
 * GameDie, GameStop and Reset end the life.
 */
using DG.Tweening;
using System.Collections.Generic;

using UnityEngine;

public class GamePlayer : MonoBehaviour
{
    public int color;

    public SpriteRenderer spriteFootCircle;

    public float ItemEffectTime = 5f;
    public float spriteFootCircleSizeMax = 2f;

    public uint killedNum = 0;
    public uint id;
    public string roleName;

    public float moveSpeed = 8f;
    public float angleSpeedMax = 5f;
    public float angleSpeedMin = 2.5f;

    /// <summary>
    /// Turn speed lost per point of score; Update recomputes angleSpeed as angleSpeedMax − score ×
    /// this value.
    /// </summary>
    [Range(0.001f, 0.005f)]
    public float angleSpeedDownUint = 0.002f;

    public float angleSpeed = 3f;

    public SnowballPeople snowballPeople;
    public Snowball snowball;
    public SnowballTrail snowballTrail;

    public GameObject speedEffect;
    public GameObject coverEffect;
    public GameObject coverBrokenEffect;

    public AIControll aiControll;

    public bool isME = false;

    public bool needRelive = false;
    public float dieTime;

    public GameObject eatSnowEffect;

    public int rankIdx;

    public bool canMove = true;

    /// <summary>
    /// -1 turns left, 1 turns right and 0 keeps the heading straight; set by SetLeft, SetRight and
    /// SetLine.
    /// </summary>
    private int turnDir = 0;

    private bool isEdge = false;

    public List<int> items = new List<int>();

    bool run = true;
    public bool IsRun
    {
        get { return run; }
    }

    public bool IsRolling
    {
        get { return canMove; }
    }

    public bool IsTurning
    {
        get { return turnDir != 0; }
    }
    public bool IsEdging
    {
        get { return isEdge; }
    }

    bool _isAI;
    /// <summary>
    /// Setting this also enables or disables the aiControll component, so aiControll must be
    /// assigned before it is set.
    /// </summary>
    public bool isAI
    {
        get { return _isAI; }
        set
        {
            _isAI = value;
            if (_isAI == true)
            {
                aiControll.enabled = true;
            }
            else
            {
                aiControll.enabled = false;
            }
        }
    }

    public float score = 0;
    /// <summary>
    /// For example, a score of 200 gives 2; Snowball grows toward this value, and the foot circle
    /// and the eat effect are scaled by it.
    /// </summary>
    public float scoreScale
    {
        get { return (1f + score / 200f); }
    }

    public Vector2 moveVector2;

    Vector3 moveVector3;
    /// <summary>
    /// Catch-up multiplier chosen by SetPos: 1 normally, 1.2 when far from the networked position.
    /// </summary>
    float speedOffset = 1f;
    /// <summary>
    /// Item multiplier on both move speed and snowball roll speed: 1.5 while a boost runs,
    /// otherwise 1.
    /// </summary>
    public float speedEffectAdd = 1f;

    /// <summary>
    /// Shield charges: StartCoverEffect sets it to 1, each HideCoverEffect call takes one away, and
    /// GameDie absorbs a hit only while it is above zero.
    /// </summary>
    int lifeEx = 0;

    public GameObject[] emojList;
    /// <summary>
    /// Seconds of invulnerability left, counted down in Update; GameRelive gives 2 and an absorbed
    /// hit gives 1.
    /// </summary>
    float protectedTime = 0;
    float normalDst;
    public bool IsProtected
    {
        get { return protectedTime > 0; }
    }

    // Update is called once per frame
    void Update()
    {
        if (run == false)
        {
            return;
        }
        if (RoomMgr.Instance.IsGameing == false)
        {
            return;
        }
        if (protectedTime > 0)
        {
            protectedTime -= Time.deltaTime;
        }

        if (moveVector3 != Vector3.zero)
        {

            // Adding the heading to a copy rotated by angleSpeed and normalising gives the
            // bisector, so each frame turns by half of angleSpeed degrees, e.g. 1.5° at angleSpeed
            // 3; the turn is per frame, not scaled by deltaTime.
            if (turnDir < 0)
            {
                moveVector3 = (moveVector3 + Quaternion.AngleAxis(-angleSpeed, Vector3.up) * moveVector3).normalized;
            }
            else if (turnDir > 0)
            {
                moveVector3 = (moveVector3 + Quaternion.AngleAxis(angleSpeed, Vector3.up) * moveVector3).normalized;
            }
            moveVector2.x = moveVector3.x;
            moveVector2.y = moveVector3.z;

            transform.rotation = Quaternion.LookRotation(moveVector3);

            // Per-frame step: direction × moveSpeed × deltaTime × catch-up multiplier × item
            // multiplier.
            Vector3 sf_pos = moveVector3 * moveSpeed * Time.deltaTime * speedOffset * speedEffectAdd;
            Vector3 pos = sf_pos + transform.position;

            if (pos.x < RoomMgr.Instance.evnMgr.rect.xMin)
            {
                pos.x = RoomMgr.Instance.evnMgr.rect.xMin;
                isEdge = true;
            }
            else if (pos.x > RoomMgr.Instance.evnMgr.rect.xMax)
            {
                pos.x = RoomMgr.Instance.evnMgr.rect.xMax;
                isEdge = true;
            }
            else
            {
                isEdge = false;
            }

            // An x overshoot stays marked when z is in range, so either edge stops the move.
            if (pos.z < RoomMgr.Instance.evnMgr.rect.yMin)
            {
                pos.z = RoomMgr.Instance.evnMgr.rect.yMin;
                isEdge = true;
            }
            else if (pos.z > RoomMgr.Instance.evnMgr.rect.yMax)
            {
                pos.z = RoomMgr.Instance.evnMgr.rect.yMax;
                isEdge = true;
            }

            // While an edge is hit, the clamped pos is discarded and the player stays put until
            // its heading leads back inside. A canMove of false, set while touching an impediment,
            // also freezes it. Score only grows on frames that actually move.
            if (canMove && !isEdge)
            {
                transform.position = pos;
                score += Vector3.Distance(sf_pos, Vector3.zero);
            }

            // For example, a scoreScale of 2 gives a foot circle scale of 1.4.
            spriteFootCircle.transform.localScale = Vector3.one * (1f + scoreScale * 0.2f);

            // Recomputed only while still above angleSpeedMin, e.g. max 5, score 1000 and unit
            // 0.002 give 3. Once at or below the minimum it stays there until Reset or GameRelive
            // restores angleSpeedMax.
            if (angleSpeed > angleSpeedMin)
            {
                angleSpeed = angleSpeedMax - score * angleSpeedDownUint;
            }
        }
    }

    public void Reset()
    {
        // Drops every pending Invoke timer so hide callbacks from the previous life cannot fire
        // after the reset.
        CancelInvoke();
        needRelive = false;
        turnDir = 0;

        // Turns off the AI controller before the object is deactivated; run false keeps Update
        // idle until GameRelive.
        isAI = false;
        run = false;
        gameObject.SetActive(false);

        score = 0;
        speedEffect.SetActive(false);
        coverEffect.SetActive(false);
        snowball.Reset();

        speedOffset = 1f;
        speedEffectAdd = 1f;

        lifeEx = 0;
        protectedTime = 0f;
        CancelInvoke();

        killedNum = 0;
        canMove = true;
        HideEmoj();
        items.Clear();
        isEdge = false;

        angleSpeed = angleSpeedMax;
    }

    void HideSpeedEffect()
    {
        speedEffect.SetActive(false);
        speedEffectAdd = 1f;
    }

    public void StartSpeedEffect()
    {
        // Cancelling the pending hide restarts the full ItemEffectTime when a second boost is
        // used.
        CancelInvoke("HideSpeedEffect");
        speedEffect.SetActive(true);

        speedEffectAdd = 1.5f;

        Invoke("HideSpeedEffect", ItemEffectTime);
    }

    void ShowConverHitBrokenEffect()
    {
        CancelInvoke("HideConverHitBrokenEffect");
        coverBrokenEffect.SetActive(true);

        Invoke("HideConverHitBrokenEffect", 2f);
    }

    void HideConverHitBrokenEffect()
    {
        coverBrokenEffect.SetActive(false);
    }

    void HideCoverEffect()
    {
        lifeEx--;
        coverEffect.SetActive(false);
    }

    public void StartCoverEffect()
    {
        CancelInvoke("HideCoverEffect");
        coverEffect.SetActive(true);

        // Same restart rule as the boost; lifeEx is set to 1, not increased, so repeated shields
        // never stack charges.
        lifeEx = 1;

        Invoke("HideCoverEffect", ItemEffectTime);
    }

    public void StartReliveEffect(float timeLen)
    {
        // Only the shield visual is shown; lifeEx is untouched, so the protection here comes from
        // protectedTime alone.
        coverEffect.SetActive(true);
        Invoke("HideCoverEffect", timeLen);

        // Also ends the 1.5 speed boost that GameRelive applies, at the same moment as the shield
        // visual.
        Invoke("HideSpeedEffect", timeLen);
    }

    public void SetDir(Vector2 vector2)
    {
        moveVector2 = vector2;
        // Maps the 2D input (x, y) onto the ground plane (x, z); moveVector2 keeps the raw
        // argument until Update overwrites it with the normalised heading.
        moveVector3 = Vector3.right * vector2.x + Vector3.forward * vector2.y;
        moveVector3.Normalize();
    }

    public void SetLeft(Vector2 vector2)
    {
        // The argument only seeds a heading when the player has none yet; otherwise only the turn
        // state changes.
        if (moveVector2 == Vector2.zero)
        {
            SetDir(vector2);
        }
        turnDir = -1;
    }

    public void SetRight(Vector2 vector2)
    {
        if (moveVector2 == Vector2.zero)
        {
            SetDir(vector2);
        }
        turnDir = 1;
    }

    public void SetLine(Vector2 vector2)
    {
        if (moveVector2 == Vector2.zero)
        {
            SetDir(vector2);
        }
        turnDir = 0;
    }

    /// <summary>
    /// Steers toward a networked position. Within twice the expected per-send distance only the
    /// normal speed is restored; beyond three times it moves 20% faster to catch up.
    /// </summary>
    public void SetPos(Vector2 pos)
    {
        Vector2 cur = new Vector2(transform.position.x, transform.position.z);
        float dist = Vector2.Distance(pos, cur);
        // For example, if this came to 0.8, a gap under 1.6 only resets speed, a gap from 1.6 to
        // 2.4 steers at normal speed, and a gap over 2.4 steers at 1.2×.
        float offset_dist = moveSpeed * Common.SEND_FRAME_STUB * 0.001f;
        if (dist < offset_dist * 2)
        {
            speedOffset = 1f;
            return;
        }

        if (dist > offset_dist * 3)
        {
            speedOffset = 1.2f;
        }
        else
        {
            speedOffset = 1f;
        }

        Vector2 dir = pos - cur;
        dir.Normalize();
        // The unit direction to the target is added to the current heading and then normalised in
        // SetDir, so the new heading points between the two rather than straight at the target.
        SetDir(dir + new Vector2(moveVector3.x, moveVector3.z));
    }

    public void GameRelive(Vector2 pos, Vector2 dir, string _name = "", int _skin = -1)
    {
        // The 2D position's y becomes world z, and the player sits on the ground plane at height
        // 0.
        transform.position = new Vector3(pos.x, 0f, pos.y);
        SetDir(dir);
        gameObject.SetActive(true);

        if (!string.IsNullOrEmpty(_name))
        {
            roleName = _name;
        }
        if (_skin >= 0)
        {
            snowballPeople.SetSkin((uint)_skin);
        }

        aiControll.Reset();
        needRelive = false;
        dieTime = 0;

        run = true;
        turnDir = 0;

        score = 0;
        speedOffset = 1f;
        speedEffectAdd = 1f;

        lifeEx = 0;

        snowball.Reset();

        // Clears timers from the previous life before the relive effect schedules its own hides.
        CancelInvoke();
        // Two seconds of invulnerability; StartReliveEffect ends the shield visual and the 1.5
        // boost after the same time.
        protectedTime = 2f;

        speedEffectAdd = 1.5f;
        StartReliveEffect(protectedTime);

        HideEatSnowMan();

        canMove = true;

        // color indexes RoomMgr's playerColors, so it must be in range for that array.
        spriteFootCircle.color = RoomMgr.Instance.playerColors[color];

        HideEmoj();
        items.Clear();
        isEdge = false;

        angleSpeed = angleSpeedMax;
    }

    public void GameDie(GamePlayer from)
    {
        // Protection only blocks kills by another player; a null source, meaning a death with no
        // killer, passes through.
        if (IsProtected && from != null)
        {

            return;
        }
        // A shield charge absorbs the hit and grants one second of protection in place of dying.
        if (lifeEx > 0)
        {
            protectedTime = 1f;
            // HideCoverEffect takes the shield's life, so its pending timer must not take another.
            CancelInvoke("HideCoverEffect");
            HideCoverEffect();
            ShowConverHitBrokenEffect();
            return;
        }
        if (from != null)
        {
            from.killedNum += 1;
            from.ShowEmoj();
            // Feedback plays on the local device only: when the local player is the killer it gets
            // a laugh and vibration, and when it is the victim it also gets a camera shake.
            if (from.isME)
            {
                AudioMgr.Instance.PlayLaugh();
                VibrateHelper.Vibrate(20);
            }
            else
            {
                if (isME)
                {
                    AudioMgr.Instance.PlayLaugh();
                    Camera.main.DOShakePosition(0.5f, 0.5f, 10, 90, true);
                    VibrateHelper.Vibrate(20);
                }
            }
        }
        snowball.OnDie();

        // needRelive and dieTime mark this player for respawn; GameRelive clears them.
        needRelive = true;
        dieTime = Time.time;
        GameStop();

        RoomMgr.Instance.AddBallDieEffect(this);
    }

    public void GameStop()
    {
        // Calls the hide methods directly so the effects end at once; HideCoverEffect here also
        // takes one from lifeEx.
        score = 0;
        items.Clear();
        HideCoverEffect();
        HideSpeedEffect();
        HideConverHitBrokenEffect();

        this.gameObject.SetActive(false);
        run = false;
    }

    public void OnCollisionBallEvent(Collider other)
    {
        // Either side's protection cancels the contact, so a freshly relived player neither dies
        // nor kills.
        if (IsProtected == true)
        {
            return;
        }

        GamePlayer otherPlayer = other.GetComponent<Snowball>().gamePlayer;
        if (otherPlayer.IsProtected == true)
        {
            return;
        }

        // The higher score wins, and equal scores make this player the loser. This is called on
        // every physics step while the balls overlap, through OnTriggerStay.
        if (this.score > otherPlayer.score)
        {
            otherPlayer.GameDie(this);
        }
        else
        {
            this.GameDie(otherPlayer);
        }
    }

    public void OnCollisionRoleEvent(Collider other)
    {
        if (IsProtected == true)
        {
            return;
        }

        // Touching another player's character kills that player regardless of score; the self
        // check skips contact between a player's own ball and body.
        GamePlayer otherPlayer = other.GetComponent<SnowballPeople>().gamePlayer;
        if (otherPlayer.IsProtected == true)
        {
            return;
        }

        if (otherPlayer == this)
        {
            return;
        }

        otherPlayer.GameDie(this);
    }

    public void SetNumberFirst()
    {
        // Puts RoomMgr's crown on this player.
        RoomMgr.Instance.crown.target = this;
    }

    /// <summary>
    /// A player holds at most one item; id is not consulted.
    /// </summary>
    public bool CanEatItem(int id = -1)
    {
        if (items.Count > 0)
        {
            return false;
        }
        return true;
    }

    public void EatItem(int id)
    {
        if (CanEatItem(id) == false)
        {
            return;
        }
        items.Add(id);
        if (isME)
        {
            AudioMgr.Instance.PlayEatItem();
        }
    }

    public void UseItem(int id)
    {
        if (items.Count == 0)
        {
            return;
        }

        for (int i = 0; i < items.Count; ++i)
        {
            if (items[i] == id)
            {
                items.RemoveAt(i);
                // Item id 0 starts the speed boost and every other id starts the shield; only the
                // first matching entry is removed.
                if (0 == id)
                {
                    StartSpeedEffect();
                }
                else
                {
                    StartCoverEffect();
                }
                if (isME)
                {
                    AudioMgr.Instance.PlayUseItem();
                }
                return;
            }
        }
    }

    public void EatSnowMan()
    {
        // Each snowman adds 50 score, which raises scoreScale by 0.25.
        score += 50;
        eatSnowEffect.gameObject.SetActive(true);
        eatSnowEffect.transform.localScale = Vector3.one * scoreScale;

        Invoke("HideEatSnowMan", 1f);

        if (isME)
        {
            AudioMgr.Instance.PlayEatSnowMan();
        }
    }

    void HideEatSnowMan()
    {
        eatSnowEffect.gameObject.SetActive(false);
    }

    public void ShowEmoj()
    {
        CancelInvoke("HideEmoj");
        // Random.Range with int arguments excludes the upper bound, so idx is a valid index of a
        // non-empty emojList.
        int idx = Random.Range(0, emojList.Length);
        emojList[idx].SetActive(true);
        // HideEmoj hides every entry, so emojis shown by earlier kills also vanish when this timer
        // fires.
        Invoke("HideEmoj", 3f);
    }

    void HideEmoj()
    {
        foreach (GameObject emoj in emojList)
        {
            emoj.SetActive(false);
        }
    }
}
