using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Xbox360Game2
{
    /// <summary>
    /// Mutable struct; edits to a copy are lost unless written back to where it is stored.
    /// </summary>
    public struct Bat
    {
        public bool bHumanControled;
        public AI_SERVE_STATE m_eServeState;
        public Vector2 xCenter;             //!< Bats center position
        public Vector2 xDim;                //!< Bats X and Y dimensions
        public float fAngle;                //!< Angle of bat in world space

        /// <summary>
        /// Previous-frame center, angle and corners let collision sweep the bat's motion between
        /// frames.
        /// </summary>
        public Vector2 xPrevCenter;         //!< Bats center position of last frame
        public Vector2 xPrevTL;             //!< TL of prev orientation
        public Vector2 xPrevTR;             //!< TR of prev orientation
        public Vector2 xPrevBR;             //!< BR of prev orientation
        public Vector2 xPrevBL;             //!< BL of prev orientation
        public float fPrevAngle;            //!< Angle of bat of last frame

        public POWER_UP_TYPE m_ePowerUp;
        public float m_fPowerUpTimer;       //!< How long does my power up last
        public float m_fImpossiballRand;
        public float m_fImpossiballRand2;

        /// <summary>
        /// Counted together with the time since the last increment.
        /// </summary>
        public int m_iHitsDuringPowerUp;
        public float m_fTimeSinceLastIncrementedHitsDuringPowerUp;

        /// <summary>
        /// The AI fields are inputs the bat reads in place of a pad, so values should stay in the
        /// ranges stated.
        /// </summary>
        public float fUpDnAI;               //!< How much the ai wants to move the bat up or down [-1,1]
        public bool bFineCtrlAI;            //!< Does the AI want me to slow down basically?    
        public float fRotLerpAI;            //!< [0,1] way through lerp the ai wants me at
        /// <summary>
        /// Last frame's AI inputs, kept alongside the current ones.
        /// </summary>
        public float fPrevUpDnAI;
        public float fPrevRotLerpAI;
        public Vector2 xAiDest;             //!< Where the ai would like me to be
        public AI_INVERT_STATE m_eAmIInvertedState;
        public float m_fAiInvertTimer;
        public bool m_bChooseTop;
        public float m_fCurrError;
        public float m_fErrorTimer;
    }
}
