/*
 * Keeps two groups of particle systems, inner and outer, and records each system's starting
 * maximum particle count and emission rate so other code can read them back through the four
 * properties. Initialize must run before StopEffects or the properties are used, because it
 * allocates the base arrays. Each base array matches its source array in length and order.
 */
using UnityEngine;

public class AOEParticleEffect : MonoBehaviour {
	public ParticleSystem[] aoeParticleSystems;
	public ParticleSystem[] aoeOutter;
	
    private float[] baseInnerMaxParticles;
	private float[] baseInnerEmissionRate;
    private float[] baseOutterMaxParticles;
	private float[] baseOutterEmissionRate;

    public float[] BaseInnerMaxParticles { get { return baseInnerMaxParticles; } }
	public float[] BaseInnerEmissionRate { get { return baseInnerEmissionRate; } }
	public float[] BaseOutterMaxParticles { get { return baseOutterMaxParticles; } }
	public float[] BaseOutterEmissionRate { get { return baseOutterEmissionRate; } }
	
	public void Initialize()
	{
		// A null group becomes an empty array, so the loops here and in StopEffects run zero times
		// instead of throwing.
		if (aoeParticleSystems == null)
		{
			aoeParticleSystems = new ParticleSystem[] { };
		}
		
		if (aoeOutter == null)
		{
			aoeOutter = new ParticleSystem[] { };
		}

	       baseInnerMaxParticles = new float[aoeParticleSystems.Length];
	        baseInnerEmissionRate = new float[aoeParticleSystems.Length];
	        for (int i = 0; i < aoeParticleSystems.Length; i++)
	        {
	           // Index i stores system i's values as they are when Initialize runs, so later
	           // changes to the systems leave these base values alone.
	           baseInnerMaxParticles[i] = aoeParticleSystems[i].maxParticles;
	            baseInnerEmissionRate[i] = aoeParticleSystems[i].emissionRate;
	        }

	        baseOutterMaxParticles = new float[aoeOutter.Length];
	        baseOutterEmissionRate = new float[aoeOutter.Length];
	        for (int i = 0; i < aoeOutter.Length; i++)
	        {
	           baseOutterMaxParticles[i] = aoeOutter[i].maxParticles;
	            baseOutterEmissionRate[i] = aoeOutter[i].emissionRate;
	        }

	}
	
	public void StopEffects()
	{
	    for (int i = 0; i < aoeParticleSystems.Length; i++)
	    {
	        // Clear after Stop removes particles that are already alive, so the effect disappears
	        // at once instead of fading out.
	        aoeParticleSystems[i].Stop();
	        aoeParticleSystems[i].Clear();
	    }
		
			for (int i = 0; i < aoeOutter.Length; i++)
	    {
	        aoeOutter[i].Stop();
	        aoeOutter[i].Clear();
	    }

	}


}
