/*
 * Fires a burst of UI confetti. Each piece is created as an Image under spawnerOrigin with a
 * random sprite. It then jumps to a random point in the box between the two end markers while
 * spinning, and destroys itself when the jump ends.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class ConfettiSpawner : MonoBehaviour
{
    public Transform spawnerOrigin;
    public Transform spawnerEnd1, spawnerEnd2;
    public float jumpPowerMin;
    public float jumpPowerMax;
    public float durationMin, durationMax;
    public float rotationMax, rotationMin;
    public int confettiAmount;
    public List<Sprite> confettiSprites;

    [ContextMenu("Confetti")]
    public void SpawnConfetti()
    {        
        for (int i = 0; i < confettiAmount; i++)
        {
            GameObject confetti = CreateConfetti();

            Vector3 endPosition = new Vector3(RandomGenerator.Random(spawnerEnd1.position.x, spawnerEnd2.position.x),RandomGenerator.Random(spawnerEnd1.position.y, spawnerEnd2.position.y), RandomGenerator.Random(spawnerEnd1.position.z, spawnerEnd2.position.z));
            Vector3 rotation = new Vector3(0, 0, RandomGenerator.Random(rotationMin, rotationMax));
            float duration = RandomGenerator.Random(durationMin, durationMax);

            // Rotation and jump share one duration, so both end together. FastBeyond360 lets a
            // rotationMax such as 720 spin a piece twice.
            confetti.transform.DOLocalRotate(rotation, duration, RotateMode.FastBeyond360);
            confetti.transform.DOJump(endPosition, RandomGenerator.Random(jumpPowerMin, jumpPowerMax), 1, duration, false).OnComplete(() => Destroy(confetti));                             
        }
    }

    GameObject CreateConfetti()
    {
        GameObject confetti = new GameObject("confetti", typeof(Image));
        // With worldPositionStays false, the new object's zero local position is kept, so every
        // piece starts at spawnerOrigin. confettiSprites must hold at least one sprite for the
        // index to be valid.
        confetti.transform.SetParent(spawnerOrigin, false);
        confetti.GetComponent<Image>().sprite = confettiSprites[RandomGenerator.Random(0, confettiSprites.Count)];

        return confetti;
    }
}
