/*
 * Countdown timer: Activate sets the remaining seconds, and Update subtracts frame time and clamps
 * at zero. IsActive is true only while time remains above zero.
 */
using UnityEngine;

namespace WizardsLuggage
{
    public class HeartOfEternityProtection : MonoBehaviour
    {
        public float ProtectionTime { get; private set; }

        public bool IsActive => ProtectionTime > 0f;

        public void Activate(float duration)
        {
            ProtectionTime = duration;
        }

        private void Update()
        {
            if (ProtectionTime > 0f)
            {
                ProtectionTime -= Time.deltaTime;

                if (ProtectionTime < 0f)
                    ProtectionTime = 0f;
            }
        }
    }
}
