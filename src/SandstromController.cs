/*
 * Controls two sandstorm particle systems, both stopped at start. Each ParticleOn call starts its
 * side with a 40 percent chance, and the stop calls halt it.
 */
using UnityEngine;

public class SandstromController : MonoBehaviour
{
    [SerializeField] ParticleSystem sandstormLeft;
    [SerializeField] ParticleSystem sandstormRigth;

    void Start()
    {
        sandstormLeft.Stop();
        sandstormRigth.Stop();
    }

    public void ParticleOnLeft()
    {
        // The int overload excludes 100, so the values 0 to 39 out of 100 pass.
        int rand = Random.Range(0, 100);
        if (rand < 40)
            sandstormLeft.Play();
    }

    public void ParticleOnRigth()
    {
        int rand = Random.Range(0, 100);
        if (rand < 40)
            sandstormRigth.Play();
    }

    public void ParticleStopLeft()
    {
        sandstormLeft.Stop();
    }

    public void ParticleStopRigth()
    {
        sandstormRigth.Stop();
    }
}
