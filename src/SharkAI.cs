/*
 * Drives a pathfinding shark through three alert modes. Sensed aspects are kept with an interest
 * value, and the one with the highest maxInterest among those with positive interest becomes the
 * focus. A "Body" focus switches to Attack, which re-plans toward it on a timer, while a "Noise"
 * focus switches to Curious and moves the navigation area's interest point. Each reached target
 * lowers every interest, drops aspects at zero and falls back to Wandering when none remain. The
 * Alert setter keeps animation, movement settings and the re-planning coroutine in step with the
 * mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;

public class SharkAI : CustomPathAI{

    public enum AlertMode{
        Wandering,
        Curious,
        Attack
    }

    public delegate void AlertModeDelegate(AlertMode alert);
    public delegate void OnTargetReachedDelegate(SharkAI sharkm,Vector3 target);

    public SharkTurnAnimation sharkAnimator;
    public Navigatable navArea;
    public Transform mouth;
    public float distancePreyMouth = 2;
    public float minimumMovementTime = 0.5f;
    public float attackRecalculationTime = 0.5f;
    public float attackAheadDistance = 3;
    public float updateInterestingPointThresold = 10;
    public OnTargetReachedDelegate OnFinishedMoving;

    /// <summary>
    /// Holds the interest value for each aspect; entries at or below 0 are removed when a target is
    /// reached.
    /// </summary>
    public Dictionary<AspectInterest, float> aspects;

    [HideInInspector]
    public AspectInterest MostInterestingAspect;
    Vector3 lastPosition;
    float lastTimeMoved;

    public AlertModeDelegate OnAlertChanged;
    AlertMode _alert;
    

    public AlertMode Alert{
        get{ return _alert; }
        set{
            if (_alert != value) {
                _alert = value;
                sharkAnimator.SetMode(_alert);
                UpdateSpeed(_alert);

                // Starting by name lets StopCoroutine stop it by the same name.
                if (_alert == AlertMode.Attack)
                    StartCoroutine("AutorecalculatePathToTarget");
                else
                    StopCoroutine("AutorecalculatePathToTarget");

                if(OnAlertChanged != null)
                    OnAlertChanged.Invoke(_alert);
            }
        }
    }

    /// <summary>
    /// Ties keep the first aspect found. Aspects with zero interest are skipped, and the result is
    /// null when none qualifies.
    /// </summary>
    private void UpdateMostInterestingAspect(){
        float maxInterest= 0;
        AspectInterest interestingAspect = null;
        foreach (var aspect in aspects.Keys) {
            if(aspect.maxInterest > maxInterest && aspects[aspect] > 0){
                maxInterest = aspect.maxInterest;
                interestingAspect = aspect;
            }
        }
        MostInterestingAspect = interestingAspect;

    }

    protected override void Start(){
        base.Start();

        aspects = new Dictionary<AspectInterest, float>();
        UpdateMostInterestingAspect();
        Alert = AlertMode.Wandering;
        // The mode starts as Wandering, so the setter above changes nothing.
        UpdateSpeed(Alert);
        DecideNextPosition();
    }

    public void Restart(){
        // Clearing the aspects and then calling Bored returns the shark to wandering from its
        // default place.
        aspects.Clear();
        UpdateMostInterestingAspect();
        Bored();  
    }
    
    void LateUpdate()
    {
        AvoidHanging();
    }

    /// <summary>
    /// If the position has not changed for longer than minimumMovementTime, a new path is
    /// requested: to the opposite side of the area, or to the target's mount point while attacking.
    /// </summary>
    void AvoidHanging(){
        if (lastPosition != transform.position)
        {
            lastPosition = transform.position;
            lastTimeMoved = Time.time;
        }
        else if (Time.time - lastTimeMoved > minimumMovementTime)
        {
            if (Alert != AlertMode.Attack || MostInterestingAspect == null){
                SearchPath (navArea.GetUnoccludedPositionFrom(transform.position));
            }
            else{
                SearchPath(MostInterestingAspect.Aspect.MountPoint.position);
            }
            lastTimeMoved = Time.time;
        }          
    }

    /// <summary>
    /// Acts only in Attack: it forgets a "Body" focus so the shark loses the player, then searches
    /// as Curious.
    /// </summary>
    public void PlayerHidden(){
        if (Alert == AlertMode.Attack) {
            var aspect = MostInterestingAspect;
            if(aspect != null && aspect.Name == "Body"){
                aspects.Remove(aspect);
            }

            UpdateMostInterestingAspect();
            Alert = AlertMode.Curious;
            DecideNextPosition();
        }
    }

    public void DetectedAspect(AspectInterest aspect)
    {        
        // Inactive aspects are ignored entirely.
        if (!aspect.Active)
            return;

        if (!aspects.ContainsKey(aspect))
            aspects.Add(aspect, 0);

        // IncreaseInterest receives the current value and returns the new one.
        aspects[aspect] = aspect.IncreaseInterest(aspects[aspect]);
        UpdateMostInterestingAspect();

        AspectInterest interesting = MostInterestingAspect;
        
        // The interest point is moved to the body before entering Attack, so the area's subset
        // already centres on it.
        if (interesting.Name == "Body" && interesting.Active) {
            navArea.InterestingPoint = interesting.Aspect.Position;
            Alert = AlertMode.Attack;
        }
        else if (interesting.Name == "Noise" && Alert != AlertMode.Attack) {
            AlertMode lastAlert = Alert;
            Alert = AlertMode.Curious;
            
            // Curious re-plans only on entering Curious or when the noise has moved past the
            // threshold. The threshold is compared with a squared distance, so 10 means about 3.16
            // units.
            if(lastAlert != AlertMode.Curious || (navArea.InterestingPoint - interesting.Aspect.Position).sqrMagnitude > updateInterestingPointThresold){
                navArea.InterestingPoint = interesting.Aspect.Position;
                DecideNextPosition();
            }
        }
    }

    /// <summary>
    /// Listeners run before the next destination is chosen, so a listener that swaps navArea
    /// affects that choice.
    /// </summary>
    public override void OnTargetReached()
    {
        if (OnFinishedMoving != null)
            OnFinishedMoving.Invoke(this,transform.position);

        DecideNextPosition();

        // ToList copies the keys, so entries can be removed while looping.
        foreach (var aspect in aspects.Keys.ToList<AspectInterest>()) {
            aspects [aspect] = aspect.DecreaseInterest (aspects [aspect]);
            if (aspects [aspect] <= 0){
                aspects.Remove(aspect);
            }
        }

        UpdateMostInterestingAspect ();
        if (MostInterestingAspect == null) {
            Bored();
        }
    }

    public override Vector3 GetFeetPosition()
    {
        return tr.position;
    }

    private void Bored(){
        // Skips the reset when the shark is already wandering at the default place, so its current
        // path is not restarted.
        if (Alert != AlertMode.Wandering || !navArea.IsInDefaultPlace) {
            navArea.ResetNavigation();
            Alert = AlertMode.Wandering;
            DecideNextPosition();
        }
    }

    public void DecideNextPosition()
    {
        // The checks are sequential, not else-if: Attack can drop to Curious in the same call, and
        // the Curious branch then picks a path.
        if (Alert == AlertMode.Wandering) {
            SearchPath(navArea.GetNextPosition(transform.position,InterestInPlace.Low));
        }
        if (Alert == AlertMode.Attack){
            // Requires a focus aspect while attacking.
            if (MostInterestingAspect.Active && MostInterestingAspect.canBeEaten) {
                SearchPath (BestAttackEndPosition(MostInterestingAspect.Aspect.MountPoint));
            }else{
                Alert = AlertMode.Curious;
            }
        }
        if (Alert == AlertMode.Curious) {
            // Curious with no focus requests no path.
            if (MostInterestingAspect != null && MostInterestingAspect.IsVeryInteresting(aspects[MostInterestingAspect]) ){
                SearchPath(navArea.GetNextPosition(transform.position, InterestInPlace.High));
            } else if (MostInterestingAspect != null ){
                SearchPath(navArea.GetNextPosition(transform.position, InterestInPlace.Medium));
            }
        }
    }

    private Vector3 BestAttackEndPosition(Transform target){
        // A positive dot means the target faces away from the shark, so the shark aims
        // attackAheadDistance ahead of it; otherwise it aims at the target itself.
        float dot = Vector3.Dot (target.forward, target.position - transform.position);

        if (dot > 0) {
            return target.position + attackAheadDistance * target.forward;
        }
        return target.position;
    }


    protected override void UpdatePosition(Vector3 direction, Vector3 targetDirection)
    {
        base.UpdatePosition(direction, targetDirection);
        // The squared length of the movement vector, scaled by 30, drives the animation speed.
        sharkAnimator.SetSpeed(direction.sqrMagnitude * 30);
    }

    public void UpdateSpeed(AlertMode alert){
        // Attack uses the exact end point and a tight end distance; the other modes interpolate
        // the end point.
        pickNextWaypointDist = 0.6f;

        if (alert == AlertMode.Wandering) {
            seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.Interpolate;
            speed = 3;
            turningSpeed = 1.5f;
            endReachedDistance = 0.6f;
        }
        if (alert == AlertMode.Curious) {
            seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.Interpolate;
            speed = 5;
            turningSpeed = 3;
            endReachedDistance = 0.6f; 
        }
        if (alert == AlertMode.Attack) {
            seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.Original;
            speed = 9;
            turningSpeed = 3;
            endReachedDistance = 0.01f; 


        }
    }

    System.Collections.IEnumerator AutorecalculatePathToTarget(){
        while (true) {
            DecideNextPosition ();
            // Repeats until leaving Attack stops the coroutine.
            yield return new WaitForSeconds (attackRecalculationTime);
        }
    }

    /// <summary>
    /// Bites when the most interesting aspect's mount point is within distancePreyMouth of the mouth.
    /// </summary>
    void OnBite(){
        // Squared distances are compared; the default of 2 bites within 2 units. SendMessage does
        // not fail when no receiver handles Bleed.
        if (MostInterestingAspect != null) {
            var center = MostInterestingAspect.Aspect.MountPoint;
            var distance = (center.position - mouth.position).sqrMagnitude;
            if (distance < distancePreyMouth * distancePreyMouth) {
                center.SendMessage ("Bleed", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
