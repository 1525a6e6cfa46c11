using UnityEngine;
using System.Collections.Generic;

public class PhysicsSystem : MonoBehaviour 
{
    const float kWalkNormalY = 0.6f; // +-53 degrees is walking, beyond that becomes a wall
    const float kCheckDirNormalY = -0.5f;

    const float kJumpGroundVelPercent = 0.25f; // +-15 degrees gives full transfer of momentum to jump
    const float kJumpPlayerVelPercentUp = 0.55f; // These are arbitrarily set based on testing in game
    const float kJumpPlayerVelPercentDown = 0.75f;

    const float kMinImpactVel = 0.8f; // Even a very shallow roll into a wall will create this low impact, but shouldn't kill you

    const int kNumCurveResolutionSteps = 4; // How many extra steps we check along the curve if we're going too fast to collide
    const float kJumpFloorMargin = 0.15f;
    const float kGroundMargin = 0.03f;

    const float kRollUnrollCooldown = 0.15f;

    // Cached arrays
    LevelCurve[] levelCurves = null;
    List<LevelShape> levelShapes = null;
    List<PhysObject> physicsObjects = null;
    MovingObject[] movingObjects = null;
    Trigger[] triggers = null;
    PlayerControl playerC;

    // Dev stuff
    public bool doLogging = false;
    bool detailedUpdateLogs = false;
    float totalTimeAdvanced = 0f;

    string boulderDeathString = "Boulder on my shoulder\nfeeling kinda older!";

    // Physics constants for player
    public float gravity = 4f;
    public float maxSpeed = 20f;

    // Collision check
    public float rollAdjustY = -0.1f;
    public float alwaysJumpTimeMargin = 0.08f;
    public float floorCheckTimeMargin = 0.5f;
    

    // ================================

    //
    // Cache information that changes rarely (moving objects, and ghost changes)
    //

	void Awake () 
    {
        CreateShapesCache();
	}

    void Start()
    {
        playerC = FindObjectOfType(typeof(PlayerControl)) as PlayerControl;
    }

    /// <summary>
    /// -1 means the player, 0 to 3 map to ghost channels, and any other index collides with
    /// everything.
    /// </summary>
    public static CollisionFlags GetChannelForGhost(int ghostIdx)
    {
        if (ghostIdx == -1)
            return CollisionFlags.PLAYER;

        if (ghostIdx == 0)
            return CollisionFlags.GHOST0;
        if (ghostIdx == 1)
            return CollisionFlags.GHOST1;
        if (ghostIdx == 2)
            return CollisionFlags.GHOST2;
        if (ghostIdx == 3)
            return CollisionFlags.GHOST3;

        return CollisionFlags.ALL;
    }

    public void CreateShapesCache()
    {
        levelCurves = FindObjectsOfType(typeof(LevelCurve)) as LevelCurve[];
        movingObjects = FindObjectsOfType(typeof(MovingObject)) as MovingObject[];
        triggers = FindObjectsOfType(typeof(Trigger)) as Trigger[];
        physicsObjects = new List<PhysObject>((FindObjectsOfType(typeof(PhysObject))) as PhysObject[]);
        levelShapes = new List<LevelShape>(FindObjectsOfType(typeof(LevelShape)) as LevelShape[]);
    }

    // Called when ghosts are respawned, or other objects dynamically added
    public void AddGhostObject(GameObject normal, GameObject ghost)
    {
        LevelShape normalShape = normal.GetComponentInChildren<LevelShape>();
        // Ghost shapes and objects are inserted before their normal counterparts, at index 0 if
        // none exist, so the ghost copy is checked first.
        int normalIdx = normalShape != null ? levelShapes.IndexOf(normalShape) : 0;
        LevelShape[] shapes = ghost.GetComponentsInChildren<LevelShape>();
        for (int i = 0; i < shapes.Length; i++)
        {
            levelShapes.Insert(normalIdx, shapes[i]);
        }

        PhysObject physObj = normal.GetComponentInChildren<PhysObject>();
        int physIdx = physObj != null ? physicsObjects.IndexOf(physObj) : 0;
        PhysObject[] objArray = ghost.GetComponentsInChildren<PhysObject>();
        for (int i = 0; i < objArray.Length; i++)
        {
            physicsObjects.Insert(physIdx, objArray[i]);
        }

        // This should not be needed outside of putting in a newly spawned gameObject that has a moving object
        movingObjects = FindObjectsOfType(typeof(MovingObject)) as MovingObject[];
    }

    //
    // Ticking the system
    //

    public void TickMovingObjects(float deltaTime)
    {
        totalTimeAdvanced += deltaTime;

        for (int i = 0; i < movingObjects.Length; i++)
        {
            // Order matters: moving objects, curves, shapes and physics objects all advance before
            // the player tick, so collisions see this tick's positions.
            movingObjects[i].PrePlayerFixedUpdate(deltaTime);
        }

        for (int i = 0; i < levelCurves.Length; i++)
        {
            levelCurves[i].PrePlayerFixedUpdate(deltaTime);
        }

        for (int i = 0, count = levelShapes.Count; i < count; i++)
        {
            levelShapes[i].UpdatePhysicsShape(false);
        }

        for (int i = 0, count = physicsObjects.Count; i < count; i++)
        {
            physicsObjects[i].PrePlayerFixedUpdate(deltaTime);
        }
    }

	public void TickMovingObjectsPreRace(float deltaTime) 
    {
        for (int i = 0; i < movingObjects.Length; i++)
        {
            if (movingObjects[i].preRaceActive)
                movingObjects[i].PrePlayerFixedUpdate(deltaTime);
        }

        for (int i = 0; i < physicsObjects.Count; i++)
        {
            if (physicsObjects[i].preRaceActive)
                physicsObjects[i].PrePlayerFixedUpdate(deltaTime);
        }
	}

    public void TickTriggers(float deltaTime)
    {
        for (int i = 0; i < triggers.Length; i++)
        {
            triggers[i].PostPlayerFixedUpdate(deltaTime);
        }
    }

    public void ResetMovingObjects()
    {
        totalTimeAdvanced = 0f;

        for (int i = 0; i < movingObjects.Length; i++)
        {
            if (movingObjects[i].preRaceActive)
                movingObjects[i].ResetVariables();
        }

        for (int i = 0; i < physicsObjects.Count; i++)
        {
            if (physicsObjects[i].preRaceActive)
                physicsObjects[i].ResetVariables();
        }
    }

    //
    //          Jumping
    //

    public bool CheckGroundBelowPlayer(ref PlayerState state, PlayerProperties physicsProps, float margin, bool setGround)
    {
        bool hitGround = false;
        Vector2 groundVel = Vector2.zero;
        Vector2 groundNormal = Vector2.zero;

        // The position is shifted down by margin for the tests and restored after, so every check
        // below sees a player sunk by margin. Any early return added here would leave the position
        // shifted.
        state.pos.y -= margin; // Push it down to check

        float radius = state.GetRadius();
        for (int i = 0; i < levelCurves.Length; i++)
        {
            if (!levelCurves[i].CheckCollisionFlags(state.collisionFlags)) continue;
            if (!levelCurves[i].overlaps(state.pos, radius))
                continue;

            float y = levelCurves[i].GetWorldPosY(state.pos.x);
            if (state.pos.y - radius < y)
            {
                groundVel = levelCurves[i].GetVelocityAtPoint(state.pos.x);
                groundNormal = levelCurves[i].GetNormalAtPoint(state.pos.x);
                hitGround = true;
                // The first overlapping curve, shape or object wins, and later ones are not
                // examined; velocity and normal come from that one hit.
                break;
            }
        }

        for (int i = 0, count = levelShapes.Count; i < count; i++)
        {
            if (!levelShapes[i].CheckCollisionFlags(state.collisionFlags)) continue;
            // checkDir points down, so shape checks only count hits whose normal points mostly up
            // (dot with down below -0.5).
            if (CheckCollision(ref levelShapes[i].physShape, ref state, radius, false, new Vector2(0, -1), ref groundNormal))
            {
                groundVel = GetVelocityAtPoint(state.pos, radius, ref levelShapes[i].physShape);
                hitGround = true;
                break;
            }
        }

        for (int i = 0, count = physicsObjects.Count; i < count; i++)
        {
            if (!physicsObjects[i].CheckCollisionFlags(state.collisionFlags)) continue;
            if (CheckCollision(ref physicsObjects[i].physShape, ref state, radius, false, new Vector2(0, -1), ref groundNormal))
            {
                groundVel = GetVelocityAtPoint(state.pos, radius, ref physicsObjects[i].physShape);
                hitGround = true;
                break;
            }
        }

        state.pos.y += margin;

        if (hitGround && setGround)
        {
            // Only want to jump off flat normal ground, so it can be jumping off a cliff edge or hitting a cliff wall
            if (groundNormal.y > kWalkNormalY)
            {
                state.onGround = true;
                state.groundVel = groundVel;
                state.groundNormal = groundNormal;
            }
        }

        return hitGround;
    }

    public bool CanJump(ref PlayerState state, PlayerProperties physicsProps)
    {
        bool success = false;
        if (state.isJumping)
        {
            if (doLogging)
                Debug.Log("Jump failed : Already Jumping");
        }
        else if (CalcJumpVelY(ref state, physicsProps) <= state.vel.y)
        {
            if (doLogging)
                Debug.Log("Jump failed : Vertical speed too high");
        }
        else if (state.onGround)
        {
            if (doLogging)
                Debug.Log("On ground, can jump");
            success = true;
        }
        else if (state.offGroundTime <= alwaysJumpTimeMargin)
        {
            if (doLogging)
                Debug.Log("Within always jump time margin " + state.offGroundTime);
            success = true;
        }
        else if (state.offGroundTime <= floorCheckTimeMargin)
        {
            // This probe can set onGround, groundVel and groundNormal, so a later CalcJumpVelY in
            // DoJump uses the ground found here.
            success = CheckGroundBelowPlayer(ref state, physicsProps, kJumpFloorMargin, true);
            if (!success)
            {
                if (doLogging)
                    Debug.Log("Jump failed : Floor check failed ");
            }
            else if (doLogging)
                Debug.Log("Found ground below player" + state.groundNormal + " " + state.groundVel + " " + state.offGroundTime);
        }
        else if (doLogging)
            Debug.Log("Jump failed : Off ground for too long");

        return success;
    }

    public float CalcJumpVelY(ref PlayerState state, PlayerProperties physicsProps)
    {
        // We may be jumping off something moving so make the player's velocity relative to that object
        float outVelY = state.vel.y - state.groundVel.y * kJumpGroundVelPercent;

        // Apply a constant impulse and jump cannot slow down player, so player can jump off of slopes more easily
        outVelY = outVelY * (outVelY > 0f ? kJumpPlayerVelPercentUp : kJumpPlayerVelPercentDown) + physicsProps.jumpSpeed;
        // The clamp applies to the relative velocity, so the final value can exceed maxJumpVelY by
        // up to a quarter of the ground's upward velocity.
        outVelY = Mathf.Min(outVelY, physicsProps.maxJumpVelY); // Final jump velocity can be clamped

        // Restore ground velocity now we have the new player velocity
        outVelY += state.groundVel.y * kJumpGroundVelPercent;

        return outVelY;
    }

    public bool DoJump(ref PlayerState state, PlayerProperties physicsProps)
    {
        bool success = false;
        if (CanJump(ref state, physicsProps))
        {
            state.vel.y = CalcJumpVelY(ref state, physicsProps);
            state.isJumping = true;
            state.onGround = false;
            success = true;
            if (physicsProps.canGlide)
                state.isGliding = true;
        }
        return success;
    }

    public bool DoGlide(ref PlayerState state, PlayerProperties physicsProps)
    {
        // Can't glide while on the floor
        if (physicsProps.canGlide && !state.isGliding && !state.onGround)
        {
            state.isGliding = true;
            return true;
        }
        return false;
    }

    public bool StopGlide(ref PlayerState state)
    {
        if (state.isGliding)
        {
            state.isGliding = false;
            return true;
        }
        return false;
    }

    public bool SetIsRolling(bool newVal, ref PlayerState state)
    {
        if (newVal == state.isRolling)
            return false; // Nothing to do

        // Rolling and standing can only toggle once kRollUnrollCooldown seconds have passed since
        // the last change.
        if (state.rollTransformTime < kRollUnrollCooldown)
            return false; // Still in cooldown

        // Need to check that you aren't turning into a ball over a tunnel edge
        if (!newVal)
        {
            foreach (LevelShape shape in levelShapes)
            {
                if (shape != null && shape.CheckCollisionFlags(state.collisionFlags))
                {
                    Vector2 hitNormal = Vector2.zero;
                    state.pos.y -= rollAdjustY; // When we stand up, we should be up a little

                    bool penetrating = CheckCollision(ref shape.physShape, ref state, state.standingRadius, false, new Vector2(0, 1), ref hitNormal);
                    
                    state.pos.y += rollAdjustY;
                    if (penetrating)
                    {
                        if (doLogging)
                            Debug.Log("Stand Failed : blocked by " + shape.name);
                        return false;
                    }
                }
            }
        }

        // rollAdjustY is negative by default, so rolling lowers the centre and standing raises it
        // by the same amount.
        if (newVal)
            state.pos.y += rollAdjustY; // Roll drops the player down a bit
        else
            state.pos.y -= rollAdjustY; // Stand increases the player's center pos
        state.isRolling = newVal;
        state.rollTransformTime = 0f;

        if (!state.isRolling)
        {
            state.rotDegs = 0f;
            state.rotSpeed = 0f;
        }

        if (state.isRolling)
        {
            state.isGliding = false;
        }

        return true;
    }
    
    public void OnSpeedBoost(ref PlayerState state, 
                             Vector2 boostVelocity, bool addVelocity, Vector2 boostAccel, float boostMinSpeed, float boostMaxSpeed,
                             float slowSpeed, float slowPerSec, float slowMinSpeed, float deltaTime)
    {
        float curSpeed = state.vel.magnitude;
        if (slowSpeed > 0f)
        {
            float newSpeed = Mathf.Max(0f, curSpeed - slowSpeed);
            // Reduce the speed straight away
            state.vel *= newSpeed / curSpeed;
            curSpeed = newSpeed;
        }

        if (slowPerSec > 0f && curSpeed > slowMinSpeed)
        {
            // Reduce the speed over time
            float slowedSpeed = Mathf.Max(0f, curSpeed - slowPerSec * deltaTime);
            slowedSpeed = Mathf.Max(slowMinSpeed, slowedSpeed);

            // Gradual slowing never goes below slowMinSpeed.
            state.vel *= slowedSpeed / curSpeed;
            curSpeed = slowedSpeed;
        }

        if (addVelocity)
            state.vel += boostVelocity;
        else
            state.vel = boostVelocity;

        // Apply more if needed
        state.vel += boostAccel * deltaTime;
        curSpeed = state.vel.magnitude;

        // Clamp max speed - either by magnitude or by component if we're boosting in a custom direction
        if (boostAccel != Vector2.zero)
        {
            Vector2 boostDir = boostAccel.normalized;
            float dirDot = Vector2.Dot(state.vel.normalized, boostDir);
            float speedInDir = curSpeed * dirDot;
            if (speedInDir > boostMaxSpeed)
            {
                // With a custom acceleration, only the component along the acceleration is trimmed
                // to boostMaxSpeed.
                state.vel = state.vel - (speedInDir - boostMaxSpeed) * boostDir;
            }
        }
        else
        {
            if (curSpeed > boostMaxSpeed)
            {
                state.vel *= boostMaxSpeed / curSpeed;
            }
        }

        // Clamp min speed
        if (boostMinSpeed > 0f && curSpeed < boostMinSpeed)
        {
            float mag = boostVelocity.magnitude;
            if (mag != 0f)
            {
                state.vel = boostVelocity * (boostMinSpeed / mag);
            }
        }
    }

    public bool CheckCollision(ref ShapeInfo physShape, ref PlayerState state, float radius, 
                               bool doResolve, Vector2 checkDir, ref Vector2 hitNormal)
    {
        switch (physShape.shape)
        {
            case ShapeType.CIRCLE:
                return CheckCollisionCircle(ref physShape, ref state, radius, doResolve, checkDir, ref hitNormal);
            case ShapeType.LOOP:
                return CheckCollisionLoop(ref physShape, ref state, radius, doResolve, checkDir, ref hitNormal);
            case ShapeType.BOX:
                return CheckCollisionBox(ref physShape, ref state, radius, doResolve, checkDir, ref hitNormal);
            default:
                return false;
        }
    }

    public bool CheckCollisionCircle(ref ShapeInfo shape, ref PlayerState state, float playerRadius, bool doResolve, Vector2 checkDir, ref Vector2 hitNormal)
    {
        Vector2 diff = (state.pos - shape.pos);
        float collisionDist = shape.radius + playerRadius; 
        float dist = diff.magnitude;
        if (dist < collisionDist)
        {
            // dist is nonzero here only if the centres differ; matching centres give a zero
            // divide.
            hitNormal = diff / dist;
            float penetration = collisionDist - dist;

            if (doResolve)
            {
                DoResolve(ref state, playerRadius, ref shape, hitNormal, penetration);
                return true;
            }

            // Without resolving, only a hit roughly opposite checkDir counts, e.g. a normal
            // pointing up when checkDir points down.
            return Vector2.Dot(hitNormal, checkDir) < kCheckDirNormalY;
        }

        return false;
    }

    public bool CheckCollisionLoop(ref ShapeInfo shape, ref PlayerState state, float playerRadius, bool doResolve, Vector2 checkDir, ref Vector2 hitNormal)
    {
        Vector2 diff = (state.pos - shape.pos);
        float dist = diff.magnitude;

        // The player collides only with the ring band of the loop, inside or outside within one
        // radius of the rim.
        if (dist < shape.radius + playerRadius && dist > shape.radius - playerRadius)
        {
            // The normal points toward the loop centre, so the player is held on the inner track
            // surface.
            hitNormal = -diff.normalized;
            // Depth is how far the player's outer edge passes the rim: dist - loopRadius +
            // playerRadius.
            float penetration = (dist - shape.radius + playerRadius);
            if (doResolve) 
            { 
                // Don't want to leave the track in the wrong direction
                if (Vector2.Dot(state.vel, hitNormal) < 0f)
                {
                    // In the upper part of the loop the entry and exit edges are let through
                    // depending on whether this runner has already looped, so it can enter once
                    // and leave once.
                    if (Vector2.Dot(hitNormal, shape.loopUpDir) > kCheckDirNormalY)
                    {
                        if (Vector2.Dot(hitNormal, shape.loopForwardDir) < 0f)
                        {
                            // On the right edge
                            if ((!state.isGhost && shape.levelObj.playerLooped) || 
                                (state.isGhost && shape.levelObj.ghostLoopedArray[state.ghostIdx]))
                            {
                                return false;
                            }
                        }
                        else if ((!state.isGhost && !shape.levelObj.playerLooped) ||
                            (state.isGhost && !shape.levelObj.ghostLoopedArray[state.ghostIdx]))
                        {
                            // On the left edge
                            return false;
                        }
                    }

                    DoResolve(ref state, playerRadius, ref shape, hitNormal, penetration);
                }
            }
        }

        // Loops always report false, so callers never register contact or ground probes from them
        // even after resolving.
        return false;
    }

    public bool CheckCollisionBox(ref ShapeInfo shape, ref PlayerState state, float radius, bool doResolve, Vector2 checkDir, ref Vector2 hitNormal)
    {
        // Start with a circle check, then a line check to work out the normal
        Vector2 diff = (state.pos - shape.pos);
        float circleRadius = radius + shape.radius;
        // A cheap circle test using shape.radius as a bounding radius; the small epsilon keeps
        // grazing contacts for the exact box test.
        if (diff.sqrMagnitude > circleRadius * circleRadius + 0.001f)
        {
            return false;
        }

        // Is inside circle radius (roughly) so do the proper box check
        // Rotate and transform to make it an AABB check
        Vector2 boxRight = (shape.rot * Vector2.right);
        Vector2 boxUp = (shape.rot * Vector2.up);
        // diff becomes box-local coordinates so the test below is axis-aligned.
        diff = new Vector2(Vector2.Dot(diff, boxRight), Vector2.Dot(diff, boxUp));

        // Perform Regular AABB Check now
        float distanceX = Mathf.Abs(diff.x) - shape.extent.x;
        float distanceY = Mathf.Abs(diff.y) - shape.extent.y;

        // Only positive axis distances add, giving the squared distance from the centre to the
        // box; zero inside the box.
        float sqrDist = 0f;
        if (distanceX > 0f) sqrDist += distanceX * distanceX;
        if (distanceY > 0f) sqrDist += distanceY * distanceY;

        if (sqrDist < radius * radius) // Lots of early outs here
        {
            float penetration = 0f;

            if (doResolve)
            {
                GetCollisionNormalBox(ref shape, ref state, radius, diff, distanceX, distanceY, shape.extent,
                    ref hitNormal, ref penetration);
                DoResolve(ref state, radius, ref shape, hitNormal, penetration);
                return true;
            }
            else
            {
                GetCollisionNormalBox(ref shape, ref state, radius, diff, distanceX, distanceY, shape.extent,
                    ref hitNormal, ref penetration);
                // Only produced a ground hit if near the top of the box
                return Vector2.Dot(hitNormal, checkDir) < kCheckDirNormalY;
            }
        }

        return false;
    }
    
    public void GetCollisionNormalBox(ref ShapeInfo shape, ref PlayerState state, 
                                      float radius, Vector2 posBS, 
                                      float distanceX, float distanceY, 
                                      Vector2 scaledExtent,
                                      ref Vector2 hitNormal, ref float penetration)
    {
        // Then find the normal
        if (distanceX < 0f)
        {
            // Pressing against vertical size of box
            penetration = radius - distanceY;
            hitNormal = shape.rot * new Vector2(0f, posBS.y < 0f ? -1 : 1);
        }
        else if (distanceY < 0f)
        {
            // Pressing against horizontal size of box
            penetration = radius - distanceX;
            hitNormal = shape.rot * new Vector2(posBS.x < 0f ? -1 : 1, 0f);
        }
        else
        {
            // Get each corner normal then compare x or y absolute value of their diff -  
            // then move back along circle to the point where the normal and diff is pointing straight along one of the box face axii
            float signX = posBS.x > 0f ? 1 : -1;
            float signY = posBS.y > 0f ? 1 : -1;
            Vector2 cornerBS = new Vector2(signX * scaledExtent.x, signY * scaledExtent.y);
            hitNormal = shape.rot * (posBS - cornerBS);
            hitNormal.Normalize();
            // A rolling ball uses the true corner normal, so it rounds box corners.
            if (state.isRolling)
            {
                penetration = radius - Vector2.Distance(posBS, cornerBS);
            }
            else
            {

                // Keep the world space corner normal
                Vector2 hitNormalWS = hitNormal;

                // Standing, the corner normal snaps to the dominant box axis and depth becomes how
                // far to move along that axis until the circle clears the corner.
                hitNormal = posBS - cornerBS;
                Vector2 cornerMove = cornerBS - posBS;
                if (Mathf.Abs(hitNormal.x) > Mathf.Abs(hitNormal.y))
                {
                    hitNormal.y = 0f;
                    // sqrt of radius squared minus the cross-axis offset squared is the circle's
                    // reach along the axis at that offset; e.g. radius 0.5, offset 0.3 gives 0.4.
                    penetration = Mathf.Sqrt(radius * radius - cornerMove.y * cornerMove.y) - Mathf.Abs(cornerMove.x);
                }
                else
                {
                    hitNormal.x = 0f;
                    penetration = Mathf.Sqrt(radius * radius - cornerMove.x * cornerMove.x) - Mathf.Abs(cornerMove.y);
                }
                hitNormal = shape.rot * hitNormal;
                hitNormal.Normalize();

                // The previous one should stick to the level surface, rather than this one which can cause fiiting issues when rolled
                if (hitNormalWS.y > hitNormal.y)
                {
                    hitNormal = hitNormalWS;
                    penetration = radius - Vector2.Distance(posBS, cornerBS);
                }
            }
        }
    }

    private void DoResolve(ref PlayerState state, float playerRadius, ref ShapeInfo shape, Vector2 normal, float penetration)
    {
        // Position is pushed out first, so the shape velocity is sampled at the resolved position.
        state.pos += normal * penetration;

        Vector2 shapeVel = GetVelocityAtPoint(state.pos, playerRadius, ref shape);

        Vector2 relVel = state.vel - shapeVel;
        
        // Velocity changes only when moving into the surface, but grounding below is set by the
        // normal alone, even when moving away.
        if (Vector2.Dot(normal, relVel) < 0f)
        {
            // Only want to register an impact with negative components (away from the surface)
            // But could get an impact on both axis if we hit the edge of a box
            float dp = Vector2.Dot(normal, relVel);
            state.impactVel = normal * dp;
            // Then clamp the velocity 
            // Less bounce when rolling into a shape is the hope (a previous post-collision bounciness was making it bounce in the opposite direction we needed)
            relVel -= state.impactVel * (1f + shape.bounciness); // if bounciness = 1, then velocity will be unchanged, with the normal inverted - ok if its been downsized by the friction already

            state.vel = relVel + shapeVel + shape.bounceVelocity;
        }

        // Normals within about 53 degrees of up count as ground; steeper ones act as walls.
        if (normal.y > kWalkNormalY)
        {
            state.onGround = true;
            state.groundVel = shapeVel;
            state.groundNormal = normal;
           state.groundMaterial = shape.soundMaterial;
        }
    }

    //
    // Collision
    //

    public void CheckShapeCollision(ref PlayerState playerState, float radius, bool doResolve)
    {
        Vector2 hitNormal = Vector2.zero;
        for (int i = 0, count = levelShapes.Count; i < count; i++)
        {
            LevelShape curShape = levelShapes[i];
            if (curShape == null) continue;
            if (!curShape.CheckCollisionFlags(playerState.collisionFlags)) continue;

            bool colliding = CheckCollision(ref curShape.physShape, ref playerState,
                radius, doResolve, new Vector2(0, -1), ref hitNormal);

            if (colliding && !playerState.isPhysicsObject)
            {
                curShape.OnPlayerContact(playerState.oldVel, hitNormal, playerState.ghostIdx);
            }
        }

        // Also use the stuff for physics objects
        for (int i = 0, count = physicsObjects.Count; i < count; i++)
        {
            PhysObject curObject = physicsObjects[i];
            if (curObject == null) continue;
            // A physics object should not physics against another active one
            if (playerState.isPhysicsObject && curObject.isActive) continue;
            // A resolving runner that is not a ghost or physics object dies when hit faster than
            // killSpeed while grounded, unless the impact points mostly into the ground.
            if (!curObject.CheckCollisionFlags(playerState.collisionFlags)) continue;

            bool colliding = CheckCollision(ref curObject.physShape, ref playerState,
                radius, doResolve, new Vector2(0, -1), ref hitNormal);

            if (doResolve && colliding && !playerState.isPhysicsObject && !playerState.isGhost &&
                 playerState.impactVel.magnitude > curObject.killSpeed &&
                 playerState.onGround && Vector2.Dot(playerState.impactVel.normalized, playerState.groundNormal) > -0.25f)
            {
                if (doLogging)
                    Debug.Log("Impact by physics object " + curObject + " at " + playerState.impactVel.magnitude);
                playerC.OnDeathTrigger(boulderDeathString, true);
            }
        }
    }

    public void CheckCurveCollision(ref PlayerState state, float radius, float deltaTime, Vector2 accel)
    {
        float highestFloorPoint = -10000f;
        int highestFloorIdx = -1;

        float lowestCeilingPoint = 10000f;
        int lowestCeilingIdx = -1;

        for (int i = 0; i < levelCurves.Length; ++i)
        {
            if (levelCurves[i].overlaps(state.pos, radius) && levelCurves[i].CheckCollisionFlags(state.collisionFlags))
            {
                // Among overlapping curves, only the highest floor under the player's top and the
                // lowest ceiling above the player's bottom are used.
                float levelY = levelCurves[i].GetWorldPosY(state.pos.x);
                if (levelCurves[i].type == LevelCurve.CurveType.FLOOR)
                {
                    if (state.pos.y + radius < levelY)
                    {
                        continue; // player is above the ground we need to collide with
                    }

                    if (levelY > highestFloorPoint)
                    {
                        highestFloorPoint = levelY;
                        highestFloorIdx = i;
                    }
                }
                else if (levelCurves[i].type == LevelCurve.CurveType.CEILING)
                {
                    if (state.pos.y - radius > levelY)
                    {
                        continue; // player is below the ceiling we need to collide with
                    }

                    if (levelY < lowestCeilingPoint)
                    {
                        lowestCeilingPoint = levelY;
                        lowestCeilingIdx = i;
                    }
                }
            }
        }

        // Make sure to catch up in the resolution
        if (highestFloorIdx != -1 && state.pos.y - radius < highestFloorPoint)
        {
            // The ground has risen above us
            // One of these hit, we still may not have position the player perfectly to put ourselves online
            // We need to reposition the player before and after the hit to trace an accurate parth across a collison

            if (state.isPhysicsObject)
            {
                // No iterations for performance reasons - and accuracy probably not that important since they won't move fast and will just uproot the trees by hitting the ground out from under them anyway
                ResolveCurveCollision(ref state, highestFloorIdx, highestFloorPoint, radius);
            }
            else
            {
                // Going to move back to the last check position because the enter into a terrain that has lifted above us will not often occur
                // and we need to perform per-iteration collision checks for accuracy, plus sort out the ground status in a non-compeltly bogus way
                state.pos = state.oldPos;
                state.vel = state.oldVel;
                // With deltaTime 0.02 and 4 steps each sub-step is 0.005 seconds; the maxSpeed
                // clamp is repeated so sub-steps match the main step.
                float time = deltaTime / kNumCurveResolutionSteps;
                for (int i = 0; i < kNumCurveResolutionSteps; i++)
                {
                    state.pos += state.vel * time + 0.5f * accel * (time * time);
                    state.vel += accel * time;

                    if (state.vel.magnitude > maxSpeed)
                    {
                        // Drag effect clamping max speed in air - movements from calling Translate should not have drag effect since they should be teleportation moves, not velocity
                        state.vel.Normalize();
                        state.vel *= maxSpeed;
                    }

                    // The floor height is re-sampled at each sub-step x position; only the curve
                    // found before the rewind is tested.
                    highestFloorPoint = levelCurves[highestFloorIdx].GetWorldPosY(state.pos.x);
                    if (state.pos.y - radius < highestFloorPoint)
                    {
                        ResolveCurveCollision(ref state, highestFloorIdx, highestFloorPoint, radius);
                    }
                }
            }
        }

        if (lowestCeilingIdx != -1 && state.pos.y + radius > lowestCeilingPoint)
        {
            // Can't just set the position out - need to produce a reflection velocity from the curve down
            Vector2 normal = levelCurves[lowestCeilingIdx].GetNormalAtPoint(state.pos.x);
            // Ceiling hits remove the upward normal part of velocity with no ground velocity and
            // no bounce, then snap just below the surface.
            if (Vector2.Dot(normal, state.vel) < 0f)
            {
                // Only want to register an impact with negative components (away from the surface)
                float dp = Mathf.Abs(Vector2.Dot(normal, state.vel));
                state.impactVel = normal * dp;
                state.vel += state.impactVel;
            }

            state.pos.y = lowestCeilingPoint - radius; // Don't interpolate, just move it back to the surface
        }
    }

    private void ResolveCurveCollision(ref PlayerState state, int curveIdx, float floorHeight, float radius)
    {
        Vector2 curveNormal = levelCurves[curveIdx].GetNormalAtPoint(state.pos.x);
        Vector2 groundVel = levelCurves[curveIdx].GetVelocityAtPoint(state.pos.x);
        Vector2 relVel = state.vel - groundVel;
        if (Vector2.Dot(curveNormal, relVel) < 0f)
        {
            float dp = Vector2.Dot(curveNormal, relVel);
            Vector2 curImpactVel = curveNormal * dp;
            relVel -= curImpactVel;
            state.vel = relVel + groundVel;

            // Only the largest impact in a tick is kept, so sub-steps do not overwrite a bigger
            // earlier hit.
            if (Mathf.Abs(dp) > state.impactVel.magnitude)
            {
                // Only take the new impact if it's greater than the other one - biggest impact takes precedence
                state.impactVel = curImpactVel;
            }
        }

        // Always snaps the player onto the curve and grounds it, even if it is moving away.
        state.pos.y = floorHeight + radius;
        state.onGround = true;
        state.groundIsCurve = true;
        state.groundMaterial = levelCurves[curveIdx].soundMaterial;
        state.groundVel = groundVel;
        state.groundNormal = curveNormal;
    }

    public Vector2 GetVelocityAtPoint(Vector2 playerPos, float playerRadius, ref ShapeInfo shape)
    {
        if (shape.rotSpeed != 0f)
        {
            // Calculate the extra velocity added by rotation
            float radiansPerSecond = 2 * Mathf.PI * (shape.rotSpeed / 360f);
            Vector2 pivotOffset = playerPos - shape.pivotPos;
            float curveRadius = pivotOffset.magnitude;
            // Rotational speed is taken at the player's contact point, one radius nearer the
            // pivot, and never below zero distance.
            float contactRadius = Mathf.Max(curveRadius - playerRadius, 0f);
            
            // Perpendicular to the pivot offset gives counter-clockwise motion for positive
            // rotSpeed; a player exactly on the pivot would divide by zero.
            Vector2 radiusPerpendicular = new Vector2(-pivotOffset.y, pivotOffset.x) / curveRadius;
            Vector2 rotVel = radiusPerpendicular * (radiansPerSecond * contactRadius);
            return shape.vel + rotVel;
        }

        return shape.vel;
    }

	public void TickPlayerPhysics(float DeltaTime, PlayerProperties physicsProps, ref PlayerState state) 
    {
        float radius = state.GetRadius();
        bool wasGrounded = state.onGround;

        // Ground state is cleared each tick and set again only by collisions or the ground probe
        // below.
        state.onGround = false;
        state.groundIsCurve = false;
        state.impactVel = Vector2.zero;
        state.oldPos = state.pos;
        state.oldVel = state.vel;

        Vector2 accel = new Vector2(0f, -gravity);
        if (state.isGliding)
        {
            // onGround was just cleared, so the reduced fall gravity applies whenever gliding and
            // falling.
            if (!state.onGround && state.vel.y < 0f)
                accel.y = -gravity / 3f;
        }
        if (state.isDead)
            accel *= 1.5f;

        // Constant-acceleration step: pos += v*t + a*t*t/2 keeps position consistent with the
        // velocity update.
        state.pos += state.vel * DeltaTime + accel * (0.5f * DeltaTime * DeltaTime);
        state.vel += accel * DeltaTime;

        if (state.vel.magnitude > maxSpeed)
        {
            // Drag effect clamping max speed in air - movements from calling Translate should not have drag effect since they should be teleportation moves, not velocity
            state.vel.Normalize();
            state.vel *= maxSpeed;
        }

        if (detailedUpdateLogs && state.ghostIdx == bcGame.checkReplayGhostIndex)
            Debug.Log("t=" + totalTimeAdvanced + " (PostMove) : x=" + state.pos.x + " y=" + state.pos.y + " onground=" + state.onGround + " vel.x=" + state.vel.x + " y=" + state.vel.y);

        // Then resolve any stuff manually
        if (!state.isDead)
        {
            CheckCurveCollision(ref state, radius, DeltaTime, accel);
            CheckShapeCollision(ref state, radius, true);
        }

        if (detailedUpdateLogs && state.ghostIdx == bcGame.checkReplayGhostIndex)
            Debug.Log("    (PostCollision) : x=" + state.pos.x + " y=" + state.pos.y + " onground=" + state.onGround + " vel.x=" + state.vel.x + " y=" + state.vel.y);

        // Sort out ground if we've been going fast at the end of a slope
        if (wasGrounded && !state.onGround && !state.isJumping)
        {
            CheckGroundBelowPlayer(ref state, physicsProps, kGroundMargin, true);
        }

        // Threshold of impact
        if (state.impactVel.sqrMagnitude < kMinImpactVel * kMinImpactVel)
        {
            state.impactVel = Vector2.zero;
        }

        // Do rolling and standing movement
        if (state.isDead)
        {
            state.rotDegs += state.rotSpeed * DeltaTime;
        }
        else
        {
            float vel;
            if (!state.isRolling)
            {
                // When standing, player's speed is compared to the current threshold speed
                if (state.onGround)
                {
                    // The idea here is that we start by accelerating to the walking speed (can recover from slowdown from slopes if we're on a static surface)
                    // Then we'll accelerate to the runing speed if we're on a flat surface (otherwise we'll reset back to the walking speed and try again)
                    // Then sprint if we manage to run fast enough on the flat surface

                    // Once we're running fast enough, the physics will simulate more properly on slopes and jumps
                    if (state.vel.x < physicsProps.walkSpeed)
                    {
                        state.vel.x += physicsProps.walkAccel * DeltaTime;
                        state.vel.x = state.vel.x < physicsProps.sprintSpeed ? state.vel.x : physicsProps.sprintSpeed;
                    }
                    else if (state.vel.x < physicsProps.runSpeed)
                    {
                        state.vel.x += physicsProps.runAccel * DeltaTime;
                        state.vel.x = state.vel.x < physicsProps.sprintSpeed ? state.vel.x : physicsProps.sprintSpeed;
                    }
                    else if (state.vel.x < physicsProps.sprintSpeed)
                    {
                        state.vel.x += physicsProps.sprintAccel * DeltaTime;
                        state.vel.x = state.vel.x < physicsProps.sprintSpeed ? state.vel.x : physicsProps.sprintSpeed;
                    }

                    // Slowly decelerate current speed otherwise forever
                    vel = state.vel.magnitude;
                    // Above sprintSpeed, speed decays by standingSpeedLossRate per second but
                    // never below sprintSpeed.
                    if (vel > physicsProps.sprintSpeed)
                        vel = Mathf.Max(physicsProps.sprintSpeed, vel - (physicsProps.standingSpeedLossRate * DeltaTime));

                    // Re-scaling the normalized velocity keeps direction; a zero velocity
                    // normalizes to zero and stays zero.
                    state.vel.Normalize();
                    state.vel *= Mathf.Abs(vel);
                }
                else
                {
                    // Slowly get back to run speed
                    if (state.vel.x < physicsProps.airRunSpeed)
                    {
                        state.vel.x = Mathf.Min(physicsProps.airRunSpeed, state.vel.x + physicsProps.airAccel * DeltaTime);
                    }
                    
                    vel = Mathf.Abs(state.vel.x);
                    if (vel > 0f)
                        vel = Mathf.Max(0f, vel - physicsProps.airStandingSpeedLossRate * DeltaTime);

                    // Keep dir and reapply speed
                    state.vel.x = state.vel.x > 0f ? vel : -vel;
                }
            }
            else if (state.isRolling)
            {
                vel = state.vel.magnitude;
                if (state.onGround)
                {
                    // Rolling lose speed over time
                    Vector2 rollingVel = (state.vel - state.groundVel);
                    float localVel = rollingVel.magnitude;
                    if (localVel > 0f)
                    {
                        localVel -= physicsProps.rollSpeedLossRate * DeltaTime;
                        localVel = localVel > 0f ? localVel : 0f;
                    }

                    rollingVel.Normalize();
                    rollingVel *= Mathf.Abs(localVel);
                    state.vel = rollingVel + state.groundVel;

                    // Rotate the player based on the rolling velocity
                    float rollLinearToAngular = (360f / ((radius * 1.08f) * Mathf.PI * 2f));
                    if (rollingVel.x > 0f)
                    {
                        state.rotSpeed = localVel * rollLinearToAngular;
                    }
                    else
                    {
                        state.rotSpeed = -localVel * rollLinearToAngular;
                    }
                }
                else
                {
                    // Have to approximate the rotation speed to the horizontal speed
                    float rotTarget = (vel * 60f);
                    if (state.rotSpeed > rotTarget)
                    {
                        state.rotSpeed = Mathf.Max(rotTarget, state.rotSpeed - 120f * DeltaTime);
                    }

                    if (state.rotSpeed < rotTarget)
                    {
                        state.rotSpeed = Mathf.Min(rotTarget, state.rotSpeed + 120f * DeltaTime);
                    }
                }
                state.rotDegs += state.rotSpeed * DeltaTime;
            }
        }

        if (!state.onGround)
        {
            state.offGroundTime += DeltaTime;
        }
        else
        {
            state.offGroundTime = 0f;
            // Landing ends any glide.
            state.isGliding = false;
        }

        state.rollTransformTime += DeltaTime;

        if (detailedUpdateLogs && state.ghostIdx == bcGame.checkReplayGhostIndex)
            Debug.Log("    (PostPlayerLogic) x=" + state.pos.x + " y=" + state.pos.y + " onground=" + state.onGround + " vel.x=" + state.vel.x + " y=" + state.vel.y);
    }

    /// <summary>
    /// A rope-like tether: only distances beyond maxDist are corrected, closer ones are free.
    /// </summary>
    public bool ApplyDistanceConstraint(ref PlayerState state, float maxDist, Vector2 attachPoint, Vector2 attachedVel)
    {
        // Normal distance constraint requires the player to
        // always be too close to each other, but not too far away
        float currentDist = Vector2.Distance(state.pos, attachPoint);
        if (currentDist > maxDist)
        {
            // We should move the player and invert it's velocity relative to 
            // the velocity of the moving shape
            Vector2 normal = state.pos - attachPoint;
            normal.Normalize();

            // Move along the surface a bit
            state.pos = attachPoint + normal * maxDist;

            Vector2 relVel = state.vel - attachedVel;
            float dp = Mathf.Max(0f, Vector2.Dot(normal, relVel));
            // dp is the outward relative speed along the tether, which is removed so the player
            // swings without bouncing back.
            state.impactVel = normal * dp;

            // Then clamp the velocity - The only time this happens is when we've pulled ourselves into
            // the surface, so we shouldn't bounce
            relVel -= state.impactVel;

            state.vel = relVel + attachedVel;
            return true;
        }

        return false;
    }

	public bool CheckPointOverlap(Vector2 clickPosWS) 
    {
        bool pointOverlaps = false;

        foreach (PhysObject physObj in physicsObjects)
        {
            float collisionRadius = physObj.physShape.radius;
            Vector2 objWorldPos = physObj.physShape.pos;
            float distFromMouse = Vector2.Distance(clickPosWS, objWorldPos);
            if (distFromMouse <= collisionRadius)
                pointOverlaps = true;
        }

        return pointOverlaps;
	}

    public bool FindCurveBelowPos(Vector2 pos, float checkDist, CollisionFlags collisionFlags, ref float yDiff, ref Vector2 curveNormal)
    {
        // yDiff starts at checkDist, so only curves closer than that below or above the point are
        // accepted.
        yDiff = checkDist;
        for (int i = 0; i < levelCurves.Length; ++i)
        {
            if (levelCurves[i].overlaps(pos, 0.01f) && levelCurves[i].CheckCollisionFlags(collisionFlags))
            {
                float sampleDist = 0.4f;
                // Curves ending within 0.4 of either side are skipped so normals are not sampled
                // at a curve's end.
                if (!levelCurves[i].overlaps(pos + new Vector2(sampleDist, 0f), 0.01f) ||
                    !levelCurves[i].overlaps(pos - new Vector2(sampleDist, 0f), 0.01f))
                {
                    // Off the end of the curve
                    continue;
                }

                float levelY = levelCurves[i].GetWorldPosY(pos.x);
                float diff = pos.y - levelY;
                if (Mathf.Abs(diff) < Mathf.Abs(yDiff))
                {
                    yDiff = diff;
                    curveNormal = levelCurves[i].GetNormalAtPoint(pos.x);
                }
            }
        }

        return yDiff < checkDist;
    }
}
