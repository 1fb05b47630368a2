/*
 * Steps a 2D value, either a UI anchored position or a scale, from a start to an end over a fixed
 * number of calls. SetMoveValue, or one of the GameObject wrappers, stores the endpoints and step
 * count and precomputes per-step velocity and acceleration for the chosen mode. Each call to
 * CalcMoveValue then advances one step. On the last step it snaps to endPos, or to startPos for a
 * jump, and switches to MoveEnd. CalcMoveValueGameObject and CalcMoveValueGameObjectScale apply
 * the result to myObj, so myObj must be set by a wrapper first.
 */
namespace SE.Utility
{
    using UnityEngine;

    public class MovePosition
    {
        /// <summary>
        /// Steps remaining. The move ends only when this reaches exactly 0, so a MoveTime of 0 or
        /// less never ends.
        /// </summary>
        private int moveTime;
        public GameObject myObj = null;
        private MoveState mode = MoveState.MoveNone;
        public Vector2 pos = new Vector2();
        public Vector2 vec = new Vector2();
        public Vector2 acc = new Vector2();
        private Vector2 startPos = new Vector2();
        private Vector2 endPos = new Vector2();
        /// <summary>
        /// EndPos minus StartPos, returned by SetMoveValueForGameObjectNowPosition.
        /// </summary>
        public Vector2 gap = new Vector2();

        public Vector2 CalcMoveValue()
        {
            switch(this.mode)
            {
                // Adds the same vec every step and snaps to endPos on the last, so the final value
                // is exactly endPos.
                case MoveState.MoveLinier:
                    this.pos.x += this.vec.x;
                    this.pos.y += this.vec.y;
                    this.moveTime--;
                    if(this.moveTime == 0)
                    {
                        this.pos.x = this.endPos.x;
                        this.pos.y = this.endPos.y;
                        this.mode = MoveState.MoveEnd;
                    }
                    return this.pos;

                // Position moves by the current vec, and only then does vec change by acc. The
                // sign of acc decides whether the motion speeds up or slows down.
                case MoveState.MoveAccel:
                case MoveState.MoveRetarded:
                    this.pos.x += this.vec.x;
                    this.pos.y += this.vec.y;
                    this.vec.x += this.acc.x;
                    this.vec.y += this.acc.y;
                    this.moveTime--;
                    if(this.moveTime == 0)
                    {
                        this.pos.x = this.endPos.x;
                        this.pos.y = this.endPos.y;
                        this.mode = MoveState.MoveEnd;
                    }
                    return this.pos;

                // Rises toward endPos for half the steps, falls back for the other half, and
                // finishes snapped to startPos rather than endPos.
                case MoveState.MoveJump:
                    this.pos.x += this.vec.x;
                    this.pos.y += this.vec.y;
                    this.vec.x += this.acc.x;
                    this.vec.y += this.acc.y;
                    this.moveTime--;
                    if(this.moveTime == 0)
                    {
                        this.pos.x = this.startPos.x;
                        this.pos.y = this.startPos.y;
                        this.mode = MoveState.MoveEnd;
                    }
                    return this.pos;

                // vec.x is used as an angle in radians that grows by acc.x each step, so x swings
                // within 60 units either side of startPos.x while y moves linearly.
                case MoveState.MoveSwing:
                case MoveState.MoveSwing2:
                    this.vec.x += this.acc.x;
                    this.pos.x = this.startPos.x + (Mathf.Sin(this.vec.x) * 60f);
                    this.pos.y += this.vec.y;
                    this.moveTime--;
                    if(this.moveTime == 0)
                    {
                        this.pos.x = this.endPos.x;
                        this.pos.y = this.endPos.y;
                        this.mode = MoveState.MoveEnd;
                    }
                    return this.pos;
            }
            // MoveEnd and MoveNone reach here and keep returning the last pos unchanged.
            return this.pos;
        }

        public void CalcMoveValueGameObject()
        {
            Vector2 vector = this.CalcMoveValue();
            RectTransform component = this.myObj.GetComponent<RectTransform>();
            component.anchoredPosition = new Vector2(vector.x, vector.y);
        }

        /// <summary>
        /// Assigning a Vector2 to localScale sets the z scale to 0.
        /// </summary>
        public void CalcMoveValueGameObjectScale()
        {
            Vector2 vector = this.CalcMoveValue();
            this.myObj.GetComponent<RectTransform>().localScale = new Vector2(vector.x, vector.y);
        }

        public bool IsMoveEnd()
        {
            return (this.mode == MoveState.MoveEnd);
        }

        public bool IsMoveNone()
        {
            return (this.mode == MoveState.MoveNone);
        }

        /// <summary>
        /// Resets pos to StartPos and precomputes vec and acc for Mode. MoveTime must be at least
        /// 1, because it divides the distance and counts down to 0.
        /// </summary>
        public void SetMoveValue(MoveState Mode, Vector2 StartPos, Vector2 EndPos, int MoveTime)
        {
            Vector2 vector = new Vector2();
            this.mode = Mode;
            this.moveTime = MoveTime;
            this.startPos.x = StartPos.x;
            this.startPos.y = StartPos.y;
            this.endPos.x = EndPos.x;
            this.endPos.y = EndPos.y;
            this.pos.x = StartPos.x;
            this.pos.y = StartPos.y;
            this.gap.x = EndPos.x - StartPos.x;
            this.gap.y = EndPos.y - StartPos.y;
            switch(Mode)
            {
                case MoveState.MoveLinier:
                    this.vec.x = (EndPos.x - StartPos.x) / ((float) MoveTime);
                    this.vec.y = (EndPos.y - StartPos.y) / ((float) MoveTime);
                    break;

                case MoveState.MoveAccel:
                    vector.x = EndPos.x - StartPos.x;
                    vector.y = EndPos.y - StartPos.y;
                    // Triangular number of the steps. With MoveTime 4 and a distance of 100, num
                    // is 10, so acc is 10 per step and vec starts at 0.
                    int num = (MoveTime * (MoveTime + 1)) / 2;
                    this.acc.x = vector.x / ((float) num);
                    this.acc.y = vector.y / ((float) num);
                    this.vec.x = 0f;
                    this.vec.y = 0f;
                    break;

                case MoveState.MoveRetarded:
                    vector.x = EndPos.x - StartPos.x;
                    vector.y = EndPos.y - StartPos.y;
                    num = (MoveTime * (MoveTime + 1)) / 2;
                    this.acc.x = -vector.x / ((float) num);
                    this.acc.y = -vector.y / ((float) num);
                    // Starts fast and slows by acc each step. With MoveTime 4 and a distance of
                    // 100, acc is -10 and vec is 40, giving 40, 70, 90, 100.
                    this.vec.x = -this.acc.x * MoveTime;
                    this.vec.y = -this.acc.y * MoveTime;
                    break;

                case MoveState.MoveJump:
                    vector.x = EndPos.x - StartPos.x;
                    vector.y = EndPos.y - StartPos.y;
                    // Integer halving: MoveTime 8 gives 4 steps up to endPos. With a distance of
                    // 100, vec is 40 and acc is -10, so pos goes 40, 70, 90, 100, then 100, 90,
                    // 70, and the eighth step snaps to startPos. An odd MoveTime such as 7 still
                    // uses 3 for the climb.
                    num = ((MoveTime / 2) * ((MoveTime / 2) + 1)) / 2;
                    this.acc.x = -vector.x / ((float) num);
                    this.acc.y = -vector.y / ((float) num);
                    this.vec.x = -this.acc.x * (MoveTime / 2);
                    this.vec.y = -this.acc.y * (MoveTime / 2);
                    break;

                case MoveState.MoveSwing:
                    this.vec.x = 0f;
                    // The angle starts at 0, so x begins at startPos.x and oscillates from there.
                    this.acc.x = 18f;
                    this.vec.y = (EndPos.y - StartPos.y) / ((float) MoveTime);
                    break;

                case MoveState.MoveSwing2:
                    // The angle starts at -18 times MoveTime, so after MoveTime steps of +18 it is
                    // back at 0.
                    this.vec.x = -18f * MoveTime;
                    this.acc.x = 18f;
                    this.vec.y = (EndPos.y - StartPos.y) / ((float) MoveTime);
                    break;
            }
        }

        /// <summary>
        /// Starts from obj's current anchoredPosition. MoveX takes only end_pos.x and keeps the
        /// current y, MoveY the reverse, and MoveXY uses end_pos whole.
        /// </summary>
        public Vector2 SetMoveValueForGameObjectNowPosition(MoveState Mode, MoveDirection direct, GameObject obj, Vector2 end_pos, int MoveTime)
        {
            this.myObj = obj;
            Vector2 vector = new Vector2();
            Vector2 vector2 = new Vector2();
            RectTransform component = obj.GetComponent<RectTransform>();
            vector.x = component.anchoredPosition.x;
            vector.y = component.anchoredPosition.y;
            if(direct == MoveDirection.MoveX)
            {
                vector2.x = end_pos.x;
                vector2.y = vector.y;
                this.SetMoveValue(Mode, vector, vector2, MoveTime);
            }
            else if(direct == MoveDirection.MoveY)
            {
                vector2.x = vector.x;
                vector2.y = end_pos.y;
                this.SetMoveValue(Mode, vector, vector2, MoveTime);
            }
            else
            {
                this.SetMoveValue(Mode, vector, end_pos, MoveTime);
            }
            return this.gap;
        }

        /// <summary>
        /// Sets the start scale immediately, so the object shows it before the first step.
        /// </summary>
        public void SetMoveValueForGameObjectScale(MoveState Mode, GameObject obj, Vector2 start_scale, Vector2 end_scale, int MoveTime)
        {
            this.myObj = obj;
            obj.GetComponent<RectTransform>().localScale = new Vector2(start_scale.x, start_scale.y);
            this.SetMoveValue(Mode, start_scale, end_scale, MoveTime);
        }

        public void SetMoveValueForGameObjectScaleAndPositionZero(MoveState Mode, GameObject obj, Vector2 start_scale, Vector2 end_scale, int MoveTime)
        {
            this.myObj = obj;
            RectTransform component = obj.GetComponent<RectTransform>();
            component.localScale = new Vector2(start_scale.x, start_scale.y);
            component.anchoredPosition = new Vector2(0f, 0f);
            this.SetMoveValue(Mode, start_scale, end_scale, MoveTime);
        }

        /// <summary>
        /// Reads the current localScale as a Vector2, dropping z, and uses it as the start.
        /// </summary>
        public void SetMoveValueForGameObjectScaleNowScale(MoveState Mode, GameObject obj, Vector2 end_scale, int MoveTime)
        {
            this.myObj = obj;
            this.SetMoveValue(Mode, obj.GetComponent<RectTransform>().localScale, end_scale, MoveTime);
        }

        public enum MoveDirection
        {
            MoveX,
            MoveY,
            MoveXY
        }

        public enum MoveState
        {
            MoveLinier,
            MoveAccel,
            MoveRetarded,
            MoveJump,
            MoveSwing,
            MoveSwing2,
            MoveEnd,
            MoveNone
        }
    }
}
