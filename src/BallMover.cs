/*
 * Moves one ball in a straight line each physics step and predicts, ahead of time, the point where
 * it will next touch something. Three parallel raycasts do the prediction: one from the ball
 * centre and one from each side, offset by the radius. CheckRay stores the predicted
 * centre-at-contact point, the reflected direction and the target object in shared fields, and can
 * also pick a gem cell lying along the path. FixedUpdate moves the ball until it passes that
 * stored point along the dominant axis of travel. It then handles walls, the shooter, blocks and
 * gems, bounces the ball and calls CheckRay again. Start must resolve the scene objects and
 * ballRadius before the first CheckRay, because every geometry helper offsets by the radius.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BallMover : MonoBehaviour
{
    /// <summary>
    /// Read only by fakeRandomAngleZ, which indexes it by frame count modulo 9, so the nine entries
    /// repeat in order.
    /// </summary>
    private static float[] fakeRandomNumber = new float[9] { 17, 38, -20, 25, 12, -17, -11, 31, 28 };
    /// <summary>
    /// Incremented on every FixedUpdate, including paused ones. It paces sprite rotation, picks the
    /// nudge in fakeRandomAngleZ2 and spaces the bounds check that runs every tenth step.
    /// </summary>
    private uint frameCnt = 0;
    public int debugLine = 0;

    public float lifetime = 2;
    /// <summary>
    /// Distance per second along transform.up, used in FixedUpdate. JumpToShooterAfterPause raises
    /// it to 30 for the return trip.
    /// </summary>
    public float speed = 20;
    public int damage = 1;
    /// <summary>
    /// Copied from StageManager in Start. Contact points, the arena limits and the gem hit
    /// threshold are all shifted by it, so it must be set before CheckRay first runs.
    /// </summary>
    private float ballRadius;
    /// <summary>
    /// Compared in FixedUpdate. Any value other than BallType.Circle turns on sprite spinning after
    /// the first bounce.
    /// </summary>
    private BallType ballType;

    private GameObject stageMgr;
    private StageManager stageMgrScript;
    private GameObject bShooter;
    private BallShooter bShooterScript;

    /// <summary>
    /// Resolved by name in Start. FixedUpdate compares colliderObj against these references to
    /// choose between BallOut, Wave and a plain bounce.
    /// </summary>
    private GameObject wallBtm;
    private GameObject wallUp;
    private GameObject wallRight;
    private GameObject wallLeft;
    private WallUp wUpScript;
    private WallRight wRightScript;
    private WallLeft wLeftScript;

    /// <summary>
    /// The object the ball is currently heading for. A null value makes FixedUpdate undo its step
    /// and call CheckRay. JumpToShooter sets it to the bottom wall and WalkSideToShooter sets it to
    /// the shooter, so each of those ends in its own branch.
    /// </summary>
    private GameObject colliderObj = null;
    /// <summary>
    /// Written only when both side rays hit within 0.3 radius of each other on different objects.
    /// It holds whichever of the two was not chosen as colliderObj.
    /// </summary>
    private GameObject colliderObjAnother = null;
    /// <summary>
    /// Predicted position of the ball centre at the moment its edge touches colliderObj. It is not
    /// the surface point itself.
    /// </summary>
    private Vector2 collidingPoint;
    private Vector2 collidingReflectVec;
    /// <summary>
    /// Together with collCheckInc, this tells FixedUpdate which single coordinate to watch and in
    /// which direction. For example, travel (0.6, -0.8) gives the Y axis, decreasing, so contact
    /// fires once y drops below collidingPoint.y.
    /// </summary>
    private bool collCheckX = true;
    private bool collCheckInc = true;
    /// <summary>
    /// Slack used in the arena-rectangle test and in the alignment tests, so that points lying
    /// exactly on a limit are not rejected by float noise.
    /// </summary>
    private float floatTolerance = 0.0001f;
    private bool paused = false;

    // spriteRotating
    private bool spriteRotating = false;
    /// <summary>
    /// Frame number at which the next spin step is applied. It is set to frameCnt + 2, so the
    /// sprite turns on every second fixed step.
    /// </summary>
    private uint frameCntRotating = 0;
    /// <summary>
    /// Grows by 30 before each Rotate call, so each spin step turns the sprite 30 degrees more than
    /// the previous step did.
    /// </summary>
    private float rotatingAmount = 0;

    // CheckRay()
    Ray2D theRay;
    /// <summary>
    /// Centre-ray hit from the latest CheckRay. The crack adjustment may have rewritten its point
    /// and normal.
    /// </summary>
    RaycastHit2D hitOrigin;
    /// <summary>
    /// The hit whose normal produced the current reflection. fakeRandomAngleZ2 reads its normal to
    /// decide on a nudge.
    /// </summary>
    RaycastHit2D hitLastUsed;

    /// <summary>
    /// Gem cell object found along the current path. DetectGemByRay leaves an existing choice in
    /// place until FixedUpdate consumes it and sets this back to null.
    /// </summary>
    private GameObject colliderGem = null;

    /// <summary>
    /// https://en.wikipedia.org/wiki/Line–line_intersection#Given_two_points_on_each_line
    /// </summary>
    public Vector2 GetIntersectionPointCoordinates(Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2, out bool found)
    {
        // This is the 2D cross product of the two direction vectors, and zero means the lines are
        // parallel. Both inputs are treated as infinite lines, not segments. Example: A1 (0,0), A2
        // (0,1), B1 (-1,2), B2 (1,2) give tmp = 2 and mu = 0.5, so the result is (0,2).
        float tmp = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);
        if (tmp == 0)
        {
            // No solution!
            found = false;
            return Vector2.zero;
        }
        // mu is the parameter along B1→B2. It may fall outside 0..1 when the crossing lies beyond
        // B1 or B2.
        float mu = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / tmp;

        found = true;
        return new Vector2(
            B1.x + (B2.x - B1.x) * mu,
            B1.y + (B2.y - B1.y) * mu
        );
    }

    private string angleToString(float angle)
    {
        // Builds log text only. The arrows follow transform.up = (-sin z, cos z), so 90 points
        // left and 270 points right. For example, 200 gives the down-right arrow because up is
        // about (0.34, -0.94).
        if (angle > 270)
        {
            return "■↗" + angle;
        }
        if (angle == 270)
        {
            return "■→" + angle;
        }
        if (angle > 180)
        {
            return "■↘" + angle;
        }
        if (angle == 180)
        {
            return "■↓" + angle;
        }
        if (angle > 90)
        {
            return "■↙" + angle;
        }
        if (angle == 90)
        {
            return "■←" + angle;
        }
        if (angle > 0)
        {
            return "■↖" + angle;
        }
        return "■↑" + angle;
    }

    private bool IsPointWallInside(Vector2 pnt)
    {
        // The ball centre must lie inside the arena rectangle shrunk by the radius, widened by
        // floatTolerance. With radius 0.1, x is accepted only between -4.4001 and 4.4001.
        if (pnt.x > (-4.5f + ballRadius - floatTolerance) && pnt.x < (4.5f - ballRadius + floatTolerance)
            && pnt.y > (-5.6f + ballRadius - floatTolerance) && pnt.y < (5.6f - ballRadius + floatTolerance))
        {
            return true;
        }
        return false;
    }

    private Vector2 GetBallCollindingCenterPoint(Ray2D ray, Vector2 pntA, Vector2 pntB, Vector2 normalVec)
    {
        // Line from the ray origin through the midpoint of the two side hits, intersected with the
        // surface line pushed out by one radius along the normal. Example: origin (0,0), hits
        // (-0.1,3) and (0.1,3), normal (0,-1), radius 0.1 give (0, 2.9).
        Vector2 pntX = (pntA + pntB) / 2;
        Vector2 pntBottom;
        Vector2 pntBottom2;
        float layerY = (-5.6f + ballRadius);
        // When both points lie below the lowest allowed centre height, the horizontal line y =
        // -5.6 + radius replaces the offset surface line. The x values 1 and 0 serve only to
        // define that line.
        if (pntA.y < layerY && pntB.y < layerY)
        {
            pntBottom = new Vector2(1f, layerY);
            pntBottom2 = new Vector2(0, layerY);
        }
        else
        {
            pntBottom = pntA + normalVec * ballRadius;
            pntBottom2 = pntB + normalVec * ballRadius;
        }

        bool found = false;
        return GetIntersectionPointCoordinates(ray.origin, pntX, pntBottom, pntBottom2, out found);
    }

    private Vector2 GetBallCollindingCenterPointOnVertex(Vector2 pntStart, Vector2 pntHit, Vector2 normalHit)
    {
        // Pushes the centre-ray hit out by one radius along its normal and draws a line through it
        // perpendicular to the normal. Intersecting that line with start→hit gives the centre
        // position when the ball's front reaches that offset surface.
        Vector2 pntBottom = pntHit + normalHit * ballRadius;
        Vector2 directVec = new Vector2(normalHit.y, -normalHit.x);
        Vector2 pntBottom2 = pntBottom + directVec;

        bool found = false;
        return GetIntersectionPointCoordinates(pntStart, pntHit, pntBottom, pntBottom2, out found);
    }

    private Vector2 GetBallCollindingCenterPointIn2Obj(Ray2D ray, Vector2 startPntFar, RaycastHit2D hitFar, RaycastHit2D hitNear)
    {
        // Extends the near hit's surface as a line perpendicular to its normal. The far side ray
        // crosses that line at pntX. pntX and the near hit point then act as two points on the
        // near surface for the usual centre calculation.
        Vector2 pntBottom = hitNear.point + new Vector2(-hitNear.normal.y, hitNear.normal.x);

        bool found = false;
        Vector2 pntX = GetIntersectionPointCoordinates(startPntFar, hitFar.point, hitNear.point, pntBottom, out found);

        return GetBallCollindingCenterPoint(ray, pntX, hitNear.point, hitNear.normal);
    }

    /** default value is false */
    public void SetPaused(bool _value)
    {
        this.paused = _value;
    }

    public void JumpToShooter(Vector3 shooterPos)
    {
        // Stops movement at once. The coroutine resumes it after its delay and a new heading.
        paused = true;
        StartCoroutine(JumpToShooterAfterPause(shooterPos));
    }

    IEnumerator JumpToShooterAfterPause(Vector3 shooterPos)
    {
        yield return new WaitForSeconds(0.3f);

        // Aims straight at the shooter position. Because colliderObj becomes the bottom wall with
        // collidingPoint at the shooter, passing that point runs the BallOut branch of
        // FixedUpdate.
        Vector3 newDir = shooterPos - transform.position;
        transform.up = newDir;

        colliderObj = wallBtm;
        collidingPoint = shooterPos;
        // Watches the dominant axis of the new heading. Example: heading (-3, -1) watches x,
        // decreasing.
        collCheckX = Mathf.Abs(newDir.x) > Mathf.Abs(newDir.y);
        if (collCheckX)
        {
            collCheckInc = (newDir.x > 0);
        }
        else
        {
            collCheckInc = (newDir.y > 0);
        }
        speed = 30;
        paused = false;
    }

    public void WalkSideToShooter()
    {
        // Targets the shooter itself, so FixedUpdate destroys the ball once it passes the
        // shooter's x.
        colliderObj = bShooter;
        collidingPoint = bShooter.transform.position;
        collCheckX = true;
        // Equal x counts as moving right, so the watched axis always has a direction.
        if (collidingPoint.x >= transform.position.x)
        {
            transform.up = Vector3.right;
            collCheckInc = true;
        }
        else
        {
            transform.up = Vector3.left;
            collCheckInc = false;
        }
    }

    private float checkDistDirRayAndPoint(Ray2D ray, Vector2 rayStartPnt, Vector2 rayHitPnt, float pntX, float pntY, bool checkDir)
    {
        Vector2 chkPnt = new Vector2(pntX, pntY);
        // With checkDir set, a point at or behind the start along the ray returns 999. That value
        // is above any accepted threshold, so the cell is skipped.
        if (checkDir && (Vector2.Dot(chkPnt - rayStartPnt, ray.direction) <= 0))
        {
            return 999f;
        }

        // vertPnt lies on the perpendicular to the ray through the cell point. The perpendicular
        // meets the ray line at the foot of the shortest path, so the returned value is the
        // sideways distance. Example: ray along +x from (0,0), point (3,0.2) gives foot (3,0) and
        // distance 0.2.
        Vector2 vertPnt = new Vector2(pntX + ray.direction.y, pntY - ray.direction.x);
        bool found = false;
        Vector2 intersectPnt = GetIntersectionPointCoordinates(rayStartPnt, rayHitPnt, chkPnt, vertPnt, out found);

        return Vector2.Distance(intersectPnt, chkPnt);
    }

    private void DetectGemByRay(Ray2D ray, Vector2 rayStartPnt, Vector2 rayHitPnt, float maxDist)
    {
        // Nothing to search when the stage holds no gems.
        if (stageMgrScript.GetNumOfGems() == 0)
        {
            return;
        }

        // A gem already chosen is kept until FixedUpdate reaches and clears it.
        if (colliderGem != null)
        {
            return;
        }

        // Start and end rounded to whole grid indices. The walk below steps one whole cell index
        // at a time between them.
        int ridxSX = Mathf.RoundToInt(rayStartPnt.x);
        int ridxSY = Mathf.RoundToInt(rayStartPnt.y);
        int ridxEX = Mathf.RoundToInt(rayHitPnt.x);
        int ridxEY = Mathf.RoundToInt(rayHitPnt.y);

        // Mostly horizontal rays step through columns and mostly vertical rays step through rows,
        // so every index along the major axis is visited once.
        if (Mathf.Abs(ray.direction.x) > Mathf.Abs(ray.direction.y))
        {
            int incX = (ridxSX > ridxEX) ? -1 : 1;
            int incY = (ridxSY > ridxEY) ? -1 : 1;
            int idxX = ridxSX;

            while (true)
            {
                // Row height of the ray at this column, using the rounded end points for the sign.
                // Example: start (0.3,0.2), direction (0.8,0.6), column 1 gives 0.2 + 0.7 × 0.75 =
                // 0.725, so cells (1,0) and (1,1) are tested.
                float ftY = rayStartPnt.y + Mathf.Abs((idxX - rayStartPnt.x) * ray.direction.y / ray.direction.x) * incY;
                float dist = Vector2.Distance(rayStartPnt, new Vector2(idxX, ftY));
                // maxDist is the shorter side-ray hit distance, so gems beyond the first obstacle
                // are ignored.
                if (dist > maxDist)
                {
                    return;
                }

                float distFloor = 999;
                float distCeil = 999;
                int theCellInt;
                int cellRowY = Mathf.FloorToInt(ftY);
                GameObject posObjFloor = stageMgrScript.getCellInfo(idxX, cellRowY, out theCellInt);
                // Cell codes above GemStart count as gems. A gem is accepted only when the ray
                // passes within 0.22 + radius of the cell centre. The direction test applies only
                // in the starting column, where the absolute value above can place the sample
                // behind the ball.
                if (theCellInt > (int)ObjType.GemStart)
                {
                    float distChk = checkDistDirRayAndPoint(ray, rayStartPnt, rayHitPnt, idxX, cellRowY, idxX == ridxSX);
                    if (distChk < (0.22f + ballRadius))
                    {
                        distFloor = Vector2.Distance(rayStartPnt, new Vector2(idxX, cellRowY));
                    }
                }

                cellRowY = Mathf.CeilToInt(ftY);
                GameObject posObjCeil = stageMgrScript.getCellInfo(idxX, cellRowY, out theCellInt);
                if (theCellInt > (int)ObjType.GemStart)
                {
                    float distChk = checkDistDirRayAndPoint(ray, rayStartPnt, rayHitPnt, idxX, cellRowY, idxX == ridxSX);
                    if (distChk < (0.22f + ballRadius))
                    {
                        distCeil = Vector2.Distance(rayStartPnt, new Vector2(idxX, cellRowY));
                    }
                }

                // The nearer of the lower and upper candidates wins, and the lower one wins a tie.
                // The 990 limit separates real distances from the 999 placeholder.
                if (distFloor <= distCeil && distFloor < 990)
                {
                    colliderGem = posObjFloor;
                    return;
                }
                if (distCeil < distFloor && distCeil < 990)
                {
                    colliderGem = posObjCeil;
                    return;
                }

                // The walk ends at the rounded end column without finding a gem, and colliderGem
                // stays null.
                if (idxX == ridxEX)
                {
                    return;
                }
                idxX += incX;
            }
        }
        else
        {
            // Same walk with the roles of x and y swapped: rows are visited and the column on each
            // side of the ray's x is tested.
            int incY = (ridxSY > ridxEY) ? -1 : 1;
            int incX = (ridxSX > ridxEX) ? -1 : 1;
            int idxY = ridxSY;

            while (true)
            {
                // Column position of the ray at this row. The sign again comes from the rounded
                // end points rather than from the direction.
                float ftX = rayStartPnt.x + Mathf.Abs((idxY - rayStartPnt.y) * ray.direction.x / ray.direction.y) * incX;
                float dist = Vector2.Distance(rayStartPnt, new Vector2(ftX, idxY));
                if (dist > maxDist)
                {
                    return;
                }

                float distFloor = 999;
                float distCeil = 999;
                int theCellInt;
                int cellColX = Mathf.FloorToInt(ftX);
                GameObject posObjFloor = stageMgrScript.getCellInfo(cellColX, idxY, out theCellInt);
                if (theCellInt > (int)ObjType.GemStart)
                {
                    float distChk = checkDistDirRayAndPoint(ray, rayStartPnt, rayHitPnt, cellColX, idxY, idxY == ridxSY);
                    if (distChk < (0.22f + ballRadius))
                    {
                        distFloor = Vector2.Distance(rayStartPnt, new Vector2(cellColX, idxY));
                    }
                }

                cellColX = Mathf.CeilToInt(ftX);
                GameObject posObjCeil = stageMgrScript.getCellInfo(cellColX, idxY, out theCellInt);
                if (theCellInt > (int)ObjType.GemStart)
                {
                    float distChk = checkDistDirRayAndPoint(ray, rayStartPnt, rayHitPnt, cellColX, idxY, idxY == ridxSY);
                    if (distChk < (0.22f + ballRadius))
                    {
                        distCeil = Vector2.Distance(rayStartPnt, new Vector2(cellColX, idxY));
                    }
                }

                if (distFloor <= distCeil && distFloor < 990)
                {
                    colliderGem = posObjFloor;
                    return;
                }
                if (distCeil < distFloor && distCeil < 990)
                {
                    colliderGem = posObjCeil;
                    return;
                }

                // Ends at the rounded end row.
                if (idxY == ridxEY)
                {
                    return;
                }
                idxY += incY;
            }
        }
    }

    //  how: 1- to check X alignment
    //          2- to check Y alignment
    //          3- to check same triangle index
    // retrun 0 : false
    //      1-3 : align
    private int check2hitObjInline(RaycastHit2D hitA, RaycastHit2D hitB, int how)
    {
        if (how == 1)
        {
            // Mode 1 requires the same row and centres at most 1.01 apart, which means
            // neighbouring cells.
            if (Mathf.Abs(hitA.transform.position.y - hitB.transform.position.y) > floatTolerance)
            {
                return 0;
            }
            if (Mathf.Abs(hitA.transform.position.x - hitB.transform.position.x) > 1.01f)
            {
                return 0;
            }
            return how;
        }
        else if (how == 2)
        {
            // Mode 2 is the column version: same x and neighbouring y.
            if (Mathf.Abs(hitA.transform.position.x - hitB.transform.position.x) > floatTolerance)
            {
                return 0;
            }
            if (Mathf.Abs(hitA.transform.position.y - hitB.transform.position.y) > 1.01f)
            {
                return 0;
            }
            return how;
        }
        else if (how == 3)
        {
            // Mode 3 requires both names to start with 'T' and share their fourth character. Names
            // that start with 'T' therefore need at least four characters. The centre-to-centre
            // offset must then lie along the shared face, which is perpendicular to hitA's normal.
            if (hitA.collider.name[0] != 'T' || hitB.collider.name[0] != 'T' || hitA.collider.name[3] != hitB.collider.name[3])
            {
                return 0;
            }

            Vector2 srcA2B = hitA.transform.position - hitB.transform.position;
            if (Mathf.Abs(Vector2.Dot(srcA2B, hitA.normal)) < floatTolerance)
            {
                return how;
            }

            return 0;
        }

        return 0;
    }

    /// <summary>
    ///  0 : others
    ///  1 : Tri1  
    ///  2 : Tri2  
    ///  3 : Tri3  
    ///  4 : Tri4  
    /// 10 : Block
    /// </summary>
    private int IsKindOfBlock(GameObject theObj)
    {
        // The fifth character is read before the 'T' test. Any object not starting with 'B'
        // therefore needs a name of at least five characters.
        if (theObj.name[0] == 'B')
        {
            return 10;
        }
        if (theObj.name[4] == 'b')
        {
            return 10;
        }

        if (theObj.name[0] == 'T')
        {
            // Converts the fourth character to a number. Example: '3' - '1' + 1 = 3. Only digits
            // '1' to '4' produce the documented codes.
            return theObj.name[3] - '1' + 1;
        }

        return 0;
    }

    private int CheckAndModHitInCrack(Ray2D theRay, ref RaycastHit2D theHit, Vector2 srcPnt)
    {
        // Tries to redirect a hit that would enter the seam between the hit cell and its
        // neighbour. It returns 1 after rewriting theHit's point and normal, and 0 otherwise.
        // theHit.distance keeps its raycast value.
        int typeB = IsKindOfBlock(theHit.collider.gameObject);
        if (typeB == 0)
        {
            return 0;
        }
        // Block layer that be came from will not be inserect to itself
        if (0 < typeB && typeB < 5)
        {
            // The cell containing the source point is left alone, so a triangle the ray starts
            // from is not treated as an obstacle.
            if (Mathf.RoundToInt(srcPnt.x) == Mathf.RoundToInt(theHit.transform.position.x)
                && Mathf.RoundToInt(srcPnt.y) == Mathf.RoundToInt(theHit.transform.position.y))
            {
                return 0;
            }
        }

        int typeA;
        int rIdxA = 0;  // rounded var
        int rIdxB = 0;
        int cellTypeA = 0;
        GameObject cellColl = null;
        // Quadrant of travel: 1 up-left, 2 up-right, 3 down-right, 4 down-left. Directions with a
        // zero component also land in 4.
        if (theRay.direction.x < 0 && theRay.direction.y > 0)
        {
            typeA = 1;
        }
        else if (theRay.direction.x > 0 && theRay.direction.y > 0)
        {
            typeA = 2;
        }
        else if (theRay.direction.x > 0 && theRay.direction.y < 0)
        {
            typeA = 3;
        }
        else
        {
            typeA = 4;
        }

        Vector2 dirB;
        // A square block or an axis-aligned face leads straight to the neighbour across that face.
        if (typeB == 10 || Mathf.Abs(theHit.normal.x * theHit.normal.y) < 0.0001f)
        {
            dirB = theHit.normal;
        }
        else
        {
            // A slanted face of the same type as the travel quadrant is left alone. The pairs
            // below map the slanted triangle and quadrant to the neighbour cell to check, and any
            // other pair is left alone.
            if (typeB == typeA)
            {
                return 0;
            }

            // Block layer set opposite itself is not OK.
            if (typeB == 1)
            {
                if (typeA == 2)
                {
                    dirB = Vector2.down;
                }
                else if (typeA == 4)
                {
                    dirB = Vector2.right;
                }
                else
                {
                    return 0;
                }
            }
            else if (typeB == 2)
            {
                if (typeA == 1)
                {
                    dirB = Vector2.down;
                }
                else if (typeA == 3)
                {
                    dirB = Vector2.left;
                }
                else
                {
                    return 0;
                }
            }
            else if (typeB == 3)
            {
                if (typeA == 2)
                {
                    dirB = Vector2.left;
                }
                else if (typeA == 4)
                {
                    dirB = Vector2.up;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                if (typeA == 1)
                {
                    dirB = Vector2.right;
                }
                else if (typeA == 3)
                {
                    dirB = Vector2.up;
                }
                else
                {
                    return 0;
                }
            }
        }

        // Neighbour cell position, rounded to grid indices for the stage lookup.
        float colX = theHit.transform.position.x + dirB.x;
        float colY = theHit.transform.position.y + dirB.y;

        rIdxA = Mathf.RoundToInt(colX);
        rIdxB = Mathf.RoundToInt(colY);
        cellColl = stageMgrScript.getCellInfo(rIdxA, rIdxB, out cellTypeA);
        // Only codes from 1 up to GemStart are solid cells here. Empty cells and gem codes leave
        // the hit unchanged.
        if (cellTypeA < 1 || cellTypeA > (int)ObjType.GemStart)
        {
            return 0;
        }

        // Block layer that be came from will not be inserect to itself
        if (0 < cellTypeA && cellTypeA < 5)
        {
            // As above, the cell the ray starts from is ignored.
            if (Mathf.RoundToInt(srcPnt.x) == rIdxA && Mathf.RoundToInt(srcPnt.y) == rIdxB)
            {
                return 0;
            }
        }

        Vector2 dirAdj;
        // Chooses which side of the hit cell the seam lies on from the neighbour direction and
        // travel quadrant. Pairs where the neighbour triangle faces away return 0.
        if (dirB.x > 0.001f)
        {
            if (typeA == 1 && cellTypeA == 2)
            {
                return 0;
            }
            if (typeA == 4 && cellTypeA == 3)
            {
                return 0;
            }
            dirAdj = (typeA == 1) ? Vector2.down : Vector2.up;
        }
        else if (dirB.x < -0.001f)
        {
            if (typeA == 2 && cellTypeA == 1)
            {
                return 0;
            }
            if (typeA == 3 && cellTypeA == 4)
            {
                return 0;
            }
            dirAdj = (typeA == 2) ? Vector2.down : Vector2.up;
        }
        else if (dirB.y > 0.001f)
        {
            if (typeA == 4 && cellTypeA == 1)
            {
                return 0;
            }
            if (typeA == 3 && cellTypeA == 2)
            {
                return 0;
            }
            dirAdj = (typeA == 4) ? Vector2.right : Vector2.left;
        }
        else
        {
            if (typeA == 2 && cellTypeA == 3)
            {
                return 0;
            }
            if (typeA == 1 && cellTypeA == 4)
            {
                return 0;
            }
            dirAdj = (typeA == 2) ? Vector2.left : Vector2.right;
        }

        Vector2 pntS;
        Vector2 pntE;
        if (dirAdj == Vector2.down)
        {
            pntS = new Vector2(1f, theHit.transform.position.y - 0.48f);
            pntE = new Vector2(-1f, theHit.transform.position.y - 0.48f);
        }
        else if (dirAdj == Vector2.up)
        {
            pntS = new Vector2(1f, theHit.transform.position.y + 0.48f);
            pntE = new Vector2(-1f, theHit.transform.position.y + 0.48f);
        }
        else if (dirAdj == Vector2.right)
        {
            pntS = new Vector2(theHit.transform.position.x + 0.48f, 1f);
            pntE = new Vector2(theHit.transform.position.x + 0.48f, -1f);
        }
        else
        {
            pntS = new Vector2(theHit.transform.position.x - 0.48f, 1f);
            pntE = new Vector2(theHit.transform.position.x - 0.48f, -1f);
        }
        bool found;
        // The new contact is where the source→hit line crosses that seam line, and the normal
        // becomes dirAdj.
        Vector2 crackHitPnt = GetIntersectionPointCoordinates(srcPnt, theHit.point, pntS, pntE, out found);

        theHit.point = crackHitPnt;
        theHit.normal = dirAdj;
        return 1;
    }

    // return value:
    //      0 : no need do anything
    //      1 : modify chkA
    //      2 : modify chkB
    //      3 : modify hitOrigin
    private int ProcessCheckAndModHitInCrack(Ray2D theRay, ref RaycastHit2D hitA, ref RaycastHit2D hitB, ref RaycastHit2D hitOrigin, Vector2 srcPntA, Vector2 srcPntB)
    {
        // Only the nearest of the three hits is offered for adjustment. If the centre hit is not
        // strictly nearest, B is chosen only when strictly nearer than A.
        if (hitOrigin.distance < hitA.distance && hitOrigin.distance < hitB.distance)
        {
            if (CheckAndModHitInCrack(theRay, ref hitOrigin, theRay.origin) > 0)
            {
                return 3;
            }
        }
        else if (hitB.distance < hitA.distance)
        {
            if (CheckAndModHitInCrack(theRay, ref hitB, srcPntB) > 0)
            {
                return 2;
            }
        }
        else
        {
            if (CheckAndModHitInCrack(theRay, ref hitA, srcPntA) > 0)
            {
                return 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Calulate intersection of circle as newPntColl
    /// </summary>
    /// <param name="pntOrgStart">origin start point</param>
    /// <param name="pntOrgColl">origin colliding point</param>
    /// <param name="usedHit">found hit info</param>
    /// <param name="newPntColl">new point output</param>
    /// <returns>found point counts</returns>
    private int AdjustPointAwayFromCollider(Vector2 pntOrgStart, Vector2 pntOrgColl, RaycastHit2D usedHit, ref Vector2 newPntColl, ref Vector2 reflVec)
    {
        // Shapes that are neither blocks nor triangles are left untouched and return 0.
        GameObject theShape = usedHit.collider.gameObject;
        int typeS = IsKindOfBlock(theShape);
        if (typeS == 0)
        {
            return 0;
        }

        float shapeX = theShape.transform.position.x;
        float shapeY = theShape.transform.position.y;
        float diffR = 0.48f;
        int rslt;

        // Only axis-aligned faces are handled. Slanted faces fall through and return 0.
        if (Mathf.Abs(usedHit.normal.x * usedHit.normal.y) < 0.0001f)
        {
            int oNX = Mathf.RoundToInt(usedHit.normal.x);
            int oNY = Mathf.RoundToInt(usedHit.normal.y);
            if (oNX == 0) // x align case
            {
                // A contact centre within the face span of ±0.48 touches the flat face, so no
                // change is made.
                if (pntOrgColl.x > shapeX - 0.48f && pntOrgColl.x < shapeX + 0.48f)
                {
                    return 0;
                }

                // Outside the span the ball meets the face's corner instead. The corner on the
                // normal's side and the contact's side becomes a circle centre of ballRadius for
                // FindLineCircleIntersections. Example: shape (1,2), normal up, contact (1.55,2.6)
                // use corner (1.48,2.48).
                if (oNY == 1)
                {
                    if (pntOrgColl.x > shapeX)
                    {
                        rslt = FindLineCircleIntersections(shapeX + diffR, shapeY + diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                    else
                    {
                        rslt = FindLineCircleIntersections(shapeX - diffR, shapeY + diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                }
                else
                {
                    if (pntOrgColl.x > shapeX)
                    {
                        rslt = FindLineCircleIntersections(shapeX + diffR, shapeY - diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                    else
                    {
                        rslt = FindLineCircleIntersections(shapeX - diffR, shapeY - diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                }
            }
            else            // y align case
            {
                if (pntOrgColl.y > shapeY - 0.48f && pntOrgColl.y < shapeY + 0.48f)
                {
                    return 0;
                }

                if (oNX == 1)
                {
                    if (pntOrgColl.y > shapeY)
                    {
                        rslt = FindLineCircleIntersections(shapeX + diffR, shapeY + diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                    else
                    {
                        rslt = FindLineCircleIntersections(shapeX + diffR, shapeY - diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                }
                else
                {
                    if (pntOrgColl.y > shapeY)
                    {
                        rslt = FindLineCircleIntersections(shapeX - diffR, shapeY + diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                    else
                    {
                        rslt = FindLineCircleIntersections(shapeX - diffR, shapeY - diffR, ballRadius, pntOrgStart, pntOrgColl, out newPntColl, out reflVec);
                    }
                }
            }

            // The -1 check runs only for results above 2.
            if (rslt > 2)
            {
                // A replacement point lying within the shape's span in x or in y is reported as
                // -1. Callers then fall back to the centre-ray vertex result.
                if ((newPntColl.x > shapeX - 0.48f && newPntColl.x < shapeX + 0.48f)
                    || (newPntColl.y > shapeY - 0.48f && newPntColl.y < shapeY + 0.48f))
                {
                    return -1;  // invalid case
                }
            }

            return rslt;
        }

        return 0;
    }

    public void CheckRay(bool logOut = false)
    {
        // Direction is taken from transform.up each call. Whoever changes the heading must call
        // this afterwards.
        Vector2 rayDir = transform.up;

        string strAngle = angleToString(transform.eulerAngles.z) + "@" + transform.position.x + "," + transform.position.y;
        theRay = new Ray2D(transform.position, rayDir);
        // Side 1 lies to the right of travel and side 2 to the left, each one radius from the
        // centre. For travel (0,1) and radius 0.1, side 1 starts at x + 0.1.
        Vector2 orignSide1 = new Vector2(theRay.direction.y, -theRay.direction.x) * ballRadius + (Vector2)transform.position;
        Vector2 orignSide2 = new Vector2(-theRay.direction.y, theRay.direction.x) * ballRadius + (Vector2)transform.position;

        // Casts up to 15 units against layer mask 0xff. The side hits' colliders are read without
        // a null test, so each side cast must hit something within that range.
        var hits1 = Physics2D.Raycast(orignSide1, theRay.direction, 15, 0xff);
        var hits2 = Physics2D.Raycast(orignSide2, theRay.direction, 15, 0xff);

        string strHit1 = " ■A:" + hits1.collider.gameObject.name + hits1.point + "D" + hits1.distance;
        string strHit2 = " ■B:" + hits2.collider.gameObject.name + hits2.point + "D" + hits2.distance;

        hitOrigin = Physics2D.Raycast(theRay.origin, theRay.direction, 15, 0xff);
        // Its return code is not used here, because any rewrite has already been written back into
        // the referenced hit.
        ProcessCheckAndModHitInCrack(theRay, ref hits1, ref hits2, ref hitOrigin, orignSide1, orignSide2);

        DetectGemByRay(theRay, theRay.origin, hitOrigin.point, Mathf.Min(hits1.distance, hits2.distance));

        Vector2 ptnResult = Vector2.zero;
        Vector2 delta = hits1.point - hits2.point;
        int chkPosRes = 9999;
        // Both side rays meet the same face of one object, so their midpoint and the shared normal
        // give the contact centre.
        if (hits1.collider == hits2.collider && hits1.normal == hits2.normal)
        {
            ptnResult = GetBallCollindingCenterPoint(theRay, hits1.point, hits2.point, hits2.normal);
            Vector2 acc = ptnResult - theRay.origin;
            float dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
            collidingReflectVec = Vector2.Reflect(rayDir, hits1.normal);
            colliderObj = hits1.collider.gameObject;
            hitLastUsed = hitOrigin;
            // The point counts as invalid when it lies behind the ball, outside the arena, or
            // inside a block or triangle area. Invalid points are still used, and only the final
            // log is forced.
            if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
            {
                Debug.Log("★★ptnColl invalid in one obj, Pnt:" + ptnResult.x + "," + ptnResult.y + ", dot:" + dotCrit + ", chkPos:" + chkPosRes);
                logOut = true;
            }
        }
        else
        {
            bool inlineHandled = false;
            // Two different objects with the same normal and hit points level along that normal
            // may form one continuous face.
            if (hits1.normal == hits2.normal && Mathf.Abs(Vector2.Dot(delta, hits1.normal)) < floatTolerance)
            {
                if ((hits1.normal.x < floatTolerance && check2hitObjInline(hits1, hits2, 1) == 1)
                    || (hits1.normal.y < floatTolerance && check2hitObjInline(hits1, hits2, 2) == 2)
                    || check2hitObjInline(hits1, hits2, 3) == 3)
                {
                    ptnResult = GetBallCollindingCenterPoint(theRay, hits1.point, hits2.point, hits2.normal);
                    Vector2 acc = ptnResult - theRay.origin;
                    float dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
                    collidingReflectVec = Vector2.Reflect(rayDir, hits1.normal);
                    // The nearer object becomes the target, so it is the one that takes the hit.
                    colliderObj = (hits1.distance < hits2.distance ? hits1.collider.gameObject : hits2.collider.gameObject);
                    hitLastUsed = hits1;
                    if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
                    {
                        Debug.Log("★★ptnColl invalid in two obj inline, Pnt:" + ptnResult.x + "," + ptnResult.y + ", dot:" + dotCrit + ", chkPos:" + chkPosRes);
                        logOut = true;
                    }
                    inlineHandled = true;
                }
            }

            bool origHitted = false;
            Vector2 tmpNewPntColl = Vector2.zero;
            Vector2 tmpReflVec = Vector2.zero;
            // The centre ray reaching something first means the ball's front meets a vertex or
            // edge before either side does.
            if (!inlineHandled && hitOrigin.distance < hits1.distance && hitOrigin.distance < hits2.distance)
            {
                ptnResult = GetBallCollindingCenterPointOnVertex(theRay.origin, hitOrigin.point, hitOrigin.normal);
                int modRslt = AdjustPointAwayFromCollider(theRay.origin, ptnResult, hitOrigin, ref tmpNewPntColl, ref tmpReflVec);
                // A result of 2 or more means the corner circle gave a replacement point, which
                // also brings its own reflection vector.
                if (modRslt >= 2)
                {
                    ptnResult = tmpNewPntColl;
                }
                Vector2 acc = ptnResult - theRay.origin;
                float dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
                if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
                {
                    Debug.Log("★Opps origin !! Pnt:" + ptnResult.x + "," + ptnResult.y + ", dot:" + dotCrit + ", chkPos:" + chkPosRes);
                    logOut = true;
                }
                else
                {
                    collidingReflectVec = Vector2.Reflect(rayDir, hitOrigin.normal);
                    if (modRslt >= 2)
                    {
                        collidingReflectVec = tmpReflVec;
                    }
                    colliderObj = hitOrigin.collider.gameObject;
                    origHitted = true;
                }
                // Set even when the point is rejected, so fakeRandomAngleZ2 reads this normal.
                hitLastUsed = hitOrigin;
            }

            if (!inlineHandled && !origHitted)
            {
                bool bothSidesTogether = false;
                float diffXY = Mathf.Abs(hits1.distance - hits2.distance);
                // Side distances within 0.3 radius count as reaching both objects together. With
                // radius 0.1, that is a gap under 0.03.
                if (diffXY < (ballRadius * 0.3f))
                {
                    bothSidesTogether = true;
                }
                // Side 2 reached its object first. The near surface is therefore side 2's, and
                // side 1's ray is the far one.
                if (hits1.distance > hits2.distance)
                {
                    ptnResult = GetBallCollindingCenterPointIn2Obj(theRay, orignSide1, hits1, hits2);
                    bool found = false;
                    // Finds where the near hit's normal line crosses side 1's ray. The corner
                    // adjustment is attempted only if that point lies farther from side 1's start
                    // than side 2's hit distance.
                    Vector2 intsPnt2 = GetIntersectionPointCoordinates(hits2.point, hits2.point + hits2.normal, orignSide1, hits1.point, out found);
                    int modRslt = 0;
                    if (Vector2.Distance(orignSide1, intsPnt2) > hits2.distance)
                    {
                        modRslt = AdjustPointAwayFromCollider(theRay.origin, ptnResult, hits2, ref tmpNewPntColl, ref tmpReflVec);
                    }
                    if (modRslt >= 2)
                    {
                        ptnResult = tmpNewPntColl;
                        collidingReflectVec = tmpReflVec;
                        colliderObj = hits2.collider.gameObject;
                        hitLastUsed = hits2;
                    }
                    else if (modRslt == -1)
                    {
                        ptnResult = GetBallCollindingCenterPointOnVertex(theRay.origin, hitOrigin.point, hitOrigin.normal);
                        collidingReflectVec = Vector2.Reflect(rayDir, hitOrigin.normal);
                        colliderObj = hitOrigin.collider.gameObject;
                        hitLastUsed = hitOrigin;
                    }
                    else
                    {
                        collidingReflectVec = Vector2.Reflect(rayDir, hits2.normal);
                        colliderObj = hits2.collider.gameObject;
                        hitLastUsed = hits2;
                    }
                    Vector2 acc = ptnResult - theRay.origin;
                    float dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
                    // If the first choice is invalid, the roles are swapped and the other object
                    // becomes the target. A second failure only forces the log.
                    if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
                    {
                        ptnResult = GetBallCollindingCenterPointIn2Obj(theRay, orignSide2, hits2, hits1);
                        acc = ptnResult - theRay.origin;
                        dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
                        collidingReflectVec = Vector2.Reflect(rayDir, hits1.normal);
                        colliderObj = hits1.collider.gameObject;
                        hitLastUsed = hits1;
                        if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
                        {
                            Debug.Log("★Opps AGAIN B !! Pnt:" + ptnResult.x + "," + ptnResult.y + ", dot:" + dotCrit + ", chkPos:" + chkPosRes);
                            logOut = true;
                        }
                    }
                }
                else
                {
                    // Mirror of the branch above, with side 1 reaching its object first.
                    ptnResult = GetBallCollindingCenterPointIn2Obj(theRay, orignSide2, hits2, hits1);
                    bool found = false;
                    Vector2 intsPnt1 = GetIntersectionPointCoordinates(hits1.point, hits1.point + hits1.normal, orignSide2, hits2.point, out found);
                    int modRslt = 0;
                    if (Vector2.Distance(orignSide2, intsPnt1) > hits1.distance)
                    {
                        modRslt = AdjustPointAwayFromCollider(theRay.origin, ptnResult, hits1, ref tmpNewPntColl, ref tmpReflVec);
                    }
                    if (modRslt >= 2)
                    {
                        ptnResult = tmpNewPntColl;
                        collidingReflectVec = tmpReflVec;
                        colliderObj = hits1.collider.gameObject;
                        hitLastUsed = hits1;
                    }
                    else if (modRslt == -1)
                    {
                        ptnResult = GetBallCollindingCenterPointOnVertex(theRay.origin, hitOrigin.point, hitOrigin.normal);
                        collidingReflectVec = Vector2.Reflect(rayDir, hitOrigin.normal);
                        colliderObj = hitOrigin.collider.gameObject;
                        hitLastUsed = hitOrigin;
                    }
                    else
                    {
                        collidingReflectVec = Vector2.Reflect(rayDir, hits1.normal);
                        colliderObj = hits1.collider.gameObject;
                        hitLastUsed = hits1;
                    }
                    Vector2 acc = ptnResult - theRay.origin;
                    float dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
                    if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
                    {
                        ptnResult = GetBallCollindingCenterPointIn2Obj(theRay, orignSide1, hits1, hits2);
                        acc = ptnResult - theRay.origin;
                        dotCrit = Vector2.Dot(theRay.direction, acc.normalized);
                        collidingReflectVec = Vector2.Reflect(rayDir, hits2.normal);
                        colliderObj = hits2.collider.gameObject;
                        hitLastUsed = hits2;
                        if (dotCrit < 0 || !IsPointWallInside(ptnResult) || (chkPosRes = stageMgrScript.checkPosInBlockTriArea(ptnResult.x, ptnResult.y)) != 0)
                        {
                            Debug.Log("★Opps AGAIN A !! Pnt:" + ptnResult.x + "," + ptnResult.y + ", dot:" + dotCrit + ", chkPos:" + chkPosRes);
                            logOut = true;
                        }
                    }
                }

                // Records the second object only for simultaneous contacts.
                if (bothSidesTogether)
                {
                    if (colliderObj == hits1.collider.gameObject)
                    {
                        colliderObjAnother = hits2.collider.gameObject;
                    }
                    else
                    {
                        colliderObjAnother = hits1.collider.gameObject;
                    }
                }
            }
        }

        // stage border ajust
        if (ptnResult.y < (-5.6f + ballRadius))
        {
            ptnResult = new Vector2(ptnResult.x, -5.6f + ballRadius);
        }

        // do some damage to blocks
        if (colliderObj.name[0] == 'B' || colliderObj.name[0] == 'T' || colliderObj.name[4] == 'b')
        {
            BlockBase scrpBlock = colliderObj.GetComponent<BlockBase>();
            if (scrpBlock == null)
            {
                Debug.Log("BlockBase script not exist. collider:" + colliderObj.name);
            }
            else
            {
                scrpBlock.AddBall(gameObject);
            }
        }

        collidingPoint = ptnResult;
        // The watched axis comes from the current heading, matching the contact test in
        // FixedUpdate.
        collCheckX = Mathf.Abs(rayDir.x) > Mathf.Abs(rayDir.y);
        if (collCheckX)
        {
            collCheckInc = (rayDir.x > 0);
        }
        else
        {
            collCheckInc = (rayDir.y > 0);
        }

        // bottom Cal debug
        string strFinal = " ●" + ptnResult;
        if (logOut)
        {
            Debug.Log(strAngle + strHit1 + strHit2 + strFinal);
        }
    }

    public void GetCheckRayResult(ref Vector2 retPnt, ref Vector2 retRefl, ref GameObject retObj)
    {
        // Running CheckRay here has its side effects too: the ball is added to the target block
        // and a gem may be chosen.
        CheckRay();
        retPnt = collidingPoint;
        retRefl = collidingReflectVec;
        retObj = colliderObj;
    }

    private Vector2 ReflectedPoint(Vector2 oldPos, Vector2 newPos)
    {
        // The distance already travelled past the contact point is replayed along the reflected
        // direction. Example: contact (1,2), position (1,2.3), reflection (0,-1) give (1,1.7).
        float howFar = Vector2.Distance(newPos, collidingPoint);
        Vector2 ans = collidingPoint + (collidingReflectVec * howFar);

        // upper layer
        if (ans.x < (-4.5f + ballRadius))
        {
            return collidingPoint;
        }
        if (ans.x > (4.5f - ballRadius))
        {
            return collidingPoint;
        }
        if (ans.y < (-5.6f + ballRadius))
        {
            return collidingPoint;
        }
        if (ans.y > (5.6f - ballRadius))
        {
            return collidingPoint;
        }

        // cell cehck
        int isCell = stageMgrScript.checkPosInBlockTriArea(ans.x, ans.y);
        // A replay that would end inside a cell area also keeps the ball at the contact point.
        if (isCell > 0)
        {
            return collidingPoint;
        }

        return ans;
    }

    // Use this for initialization
    void Start()
    {
        // Scene objects are found by name and their components are read directly. Each named
        // object and component must therefore exist.
        bShooter = GameObject.Find("Shooter");
        bShooterScript = bShooter.GetComponent<BallShooter>();

        stageMgr = GameObject.Find("StageManager");
        stageMgrScript = stageMgr.GetComponent<StageManager>();

        wallBtm = GameObject.Find("WallBottom");
        wallUp = GameObject.Find("WallUp");
        wallRight = GameObject.Find("WallRight");
        wallLeft = GameObject.Find("WallLeft");

        wUpScript = wallUp.GetComponent<WallUp>();
        wRightScript = wallRight.GetComponent<WallRight>();
        wLeftScript = wallLeft.GetComponent<WallLeft>();

        // Resets the first child's rotation. Movement rotates the parent, and FixedUpdate restores
        // the child's angle after each bounce.
        transform.GetChild(0).transform.eulerAngles = Vector3.zero;

        ballRadius = stageMgrScript.GetBallRadius();
        ballType = stageMgrScript.GetBallType();

        // immediate move
        if (stageMgrScript.Get_CurrStatus() >= StageStatus.ShotStarted)
        {
            CheckRay(bShooterScript.Is1stShot());
        }
    }

    private Vector3 randomAngle()
    {
        // 275 to 445 wraps to 275–360 or 0–85 degrees, which keeps the heading within 85 degrees
        // of straight up. Example: 400 becomes 40, giving about (-0.643, 0.766).
        float rAngle = Random.Range(275f, 445f);
        if (rAngle >= 360f)
        {
            rAngle -= 360f;
        }
        // Uses the same (-sin, cos) form as transform.up, so the angle maps to a matching heading.
        // 3.1416 is used for pi.
        Vector3 retD = new Vector3(-Mathf.Sin(rAngle * 3.1416f / 180), Mathf.Cos(rAngle * 3.1416f / 180), -0.02f);

        return retD;
    }

    private float fakeRandomAngleZ(uint _frameCnt)
    {
        // Cycles through the table. Frame 10 reads entry 1 and frame 18 reads entry 0.
        return fakeRandomNumber[_frameCnt % 9];
    }

    private float fakeRandomAngleZ2(uint _frameCnt)
    {
        // Even frames never nudge. On odd frames the nudge is 0, 12 or 24 degrees, or the
        // negatives, and depends on frame % 3.
        if (_frameCnt % 2 == 0)
        {
            return 0f;
        }

        float zAngle = transform.eulerAngles.z;
        // Only axis-aligned normals can nudge, and only when the heading lies within a 20-degree
        // band on either side of the normal direction, 10 to 30 degrees from it. Example: normal
        // up, z 20, frame 7 returns 12.
        if (hitLastUsed.normal == Vector2.up)
        {
            if (10f < zAngle && zAngle < 30f)
            {
                return (_frameCnt % 3) * 12f;
            }
            if (330 < zAngle && zAngle < 350f)
            {
                return (_frameCnt % 3) * -12f;
            }
        }
        else if (hitLastUsed.normal == Vector2.down)
        {
            if (190f < zAngle && zAngle < 210f)
            {
                return (_frameCnt % 3) * 12f;
            }
            if (150 < zAngle && zAngle < 170f)
            {
                return (_frameCnt % 3) * -12f;
            }
        }
        else if (hitLastUsed.normal == Vector2.right)
        {
            if (280f < zAngle && zAngle < 300f)
            {
                return (_frameCnt % 3) * 12f;
            }
            if (240 < zAngle && zAngle < 260f)
            {
                return (_frameCnt % 3) * -12f;
            }
        }
        else if (hitLastUsed.normal == Vector2.left)
        {
            if (100f < zAngle && zAngle < 120f)
            {
                return (_frameCnt % 3) * 12f;
            }
            if (60 < zAngle && zAngle < 80f)
            {
                return (_frameCnt % 3) * -12f;
            }
        }

        return 0f;
    }

    void FixedUpdate()
    {
        // Counted before the pause test, so spin timing and the nudge keep advancing while paused.
        ++frameCnt;
        if (paused)
        {
            return;
        }

        bool bCheck = false;
        bool gemCheck = false;

        Vector3 oldPos = transform.position;
        // Time.deltaTime inside FixedUpdate gives the fixed step. At speed 20 with a 0.02 step,
        // the ball moves 0.4 units.
        transform.position += transform.up * Time.deltaTime * speed;

        if (spriteRotating && frameCntRotating <= frameCnt)
        {
            rotatingAmount += 30f;
            transform.GetChild(0).transform.Rotate(0f, 0f, rotatingAmount);
            frameCntRotating = frameCnt + 2;
        }

        // With no target the step is undone, so the ball never moves without a predicted contact.
        if (colliderObj == null)
        {
            transform.position = oldPos;
            CheckRay();
            return;
        }

        // Only the watched coordinate is compared. Contact fires on the first step that crosses
        // collidingPoint on that axis, and the gem test uses the gem's centre on the same axis.
        if (collCheckX)
        {
            if (collCheckInc)
            {
                if (transform.position.x > collidingPoint.x)
                {
                    bCheck = true;
                }
                if (colliderGem)
                {
                    if (transform.position.x > colliderGem.transform.position.x)
                    {
                        gemCheck = true;
                    }
                }
            }
            else
            {
                if (transform.position.x < collidingPoint.x)
                {
                    bCheck = true;
                }
                if (colliderGem)
                {
                    if (transform.position.x < colliderGem.transform.position.x)
                    {
                        gemCheck = true;
                    }
                }
            }
        }
        else
        {
            if (collCheckInc)
            {
                if (transform.position.y > collidingPoint.y)
                {
                    bCheck = true;
                }
                if (colliderGem)
                {
                    if (transform.position.y > colliderGem.transform.position.y)
                    {
                        gemCheck = true;
                    }
                }
            }
            else
            {
                if (transform.position.y < collidingPoint.y)
                {
                    bCheck = true;
                }
                if (colliderGem)
                {
                    if (transform.position.y < colliderGem.transform.position.y)
                    {
                        gemCheck = true;
                    }
                }
            }
        }

        if (gemCheck)
        {
            GemBase scrpGem = colliderGem.GetComponent<GemBase>();
            scrpGem.BallTouchMe();
            // A gem whose eighth name character is 'a' relaunches the ball from its centre on a
            // random upward heading. The rest of the step is skipped, including any wall or block
            // contact this step.
            if (colliderGem.name[7] == 'a')
            {
                transform.up = randomAngle();
                transform.position = colliderGem.transform.position;
                colliderGem = null;
                CheckRay();
                return;
            }
            stageMgrScript.GemTouched(colliderGem);
            colliderGem = null;
        }

        if (bCheck)
        {
            // The bottom wall ends the ball's run at the contact point. JumpToShooter reuses this
            // branch.
            if (colliderObj == wallBtm)
            {
                transform.position = collidingPoint;
                bShooterScript.BallOut(gameObject);
                return;
            }

            // The shooter target set by WalkSideToShooter removes the ball.
            if (colliderObj == bShooter)
            {
                Destroy(gameObject);
                return;
            }

            // bounce to other side
            if (colliderObj == wallUp)
            {
                wUpScript.Wave();
            }
            else if (colliderObj == wallLeft)
            {
                wLeftScript.Wave();
            }
            else if (colliderObj == wallRight)
            {
                wRightScript.Wave();
            }

            // Matches the test in CheckRay that registered the ball, so every block registered
            // with AddBall gets RemoveBall here before taking damage.
            if (colliderObj.name[0] == 'B' || colliderObj.name[0] == 'T' || colliderObj.name[4] == 'b')
            {
                BlockBase scrpBlock = colliderObj.GetComponent<BlockBase>();
                scrpBlock.RemoveBall(gameObject);
                scrpBlock.GotDamage();
            }

            // The child's world rotation is saved because turning the parent would also turn the
            // sprite.
            Vector3 tmpChildRot = transform.GetChild(0).transform.eulerAngles;
            transform.up = collidingReflectVec;
            if (spriteRotating)
            {
                // When the nudge is nonzero, the heading is rotated and the reflection vector is
                // rebuilt from the new angle, so ReflectedPoint replays along the nudged
                // direction. The angle is wrapped into 0–360.
                float fakeVal = fakeRandomAngleZ2(frameCnt);
                float newAngle = transform.eulerAngles.z + fakeVal;
                if (newAngle >= 360f)
                {
                    newAngle -= 360f;
                }
                else if (newAngle < 0f)
                {
                    newAngle += 360f;
                }

                if ((fakeVal < -0.1f) || 0.1f < fakeVal)
                {
                    transform.eulerAngles = new Vector3(0f, 0f, newAngle);
                    collidingReflectVec = new Vector3(-Mathf.Sin(newAngle * 3.1416f / 180), Mathf.Cos(newAngle * 3.1416f / 180), -0.02f);
                }
            }
            // The overshoot is replayed along the new direction, or the ball stops at the contact
            // point if that path is blocked.
            transform.position = ReflectedPoint(oldPos, transform.position);

            // leave sprite alone
            transform.GetChild(0).transform.eulerAngles = tmpChildRot;

            // case alreay spriteRotating, just return tmp back
            if (ballType != BallType.Circle && !spriteRotating)
            {
                spriteRotating = true;
                frameCntRotating = frameCnt + 2;
            }

            // A new contact must be predicted, because collidingPoint and colliderObj still
            // describe the surface just left.
            CheckRay();
        }
        else if (gemCheck)
        {
            // After a plain gem is touched, the path is searched again so the next gem or contact
            // can be found.
            CheckRay();
        }

        // optional checking
        if (frameCnt % 10 == 0)
        {
            // A wider box than the arena limits catches a ball that slipped out between bounces.
            // That ball is handed back through BallOut.
            if ((transform.position.x < -4.5f) || (transform.position.x > 4.5f) || (transform.position.y < -6f) || (transform.position.y > 6.6f))
            {
                Debug.Log("★★invalid pos:" + transform.position.x + "," + transform.position.y + ". up:" + transform.up);
                bShooterScript.BallOut(gameObject);
            }
        }
    }
}
