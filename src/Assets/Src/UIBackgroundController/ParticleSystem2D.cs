/*
 * Runs UI particles by hand each frame. Update ages, moves and removes the tracked particles.
 * Then, while emitting is on, it turns emitRate into whole particles up to the cap set by
 * AcceptStart.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Particles of the UI background: AcceptStart(n) keeps up to n particles drifting over the area,
/// each one a copy of the particle template that lives for a while; AcceptEnd() stops and clears them.
/// </summary>
public class ParticleSystem2D : MonoBehaviour
{
	[SerializeField]
	protected RectTransform pfb_particle;
	[SerializeField]
	protected RectTransform area;
	[SerializeField]
	protected float emitRate = 20f;
	[SerializeField]
	protected Vector2 speedRange = new Vector2(20f, 60f);
	[SerializeField]
	protected Vector2 lifetimeRange = new Vector2(4f, 8f);

	protected class Particle
	{
		public RectTransform rect;
		public Vector2 position;
		public Vector2 velocity;
		public float lifeLeft;
	}

	protected List<Particle> particles = new List<Particle>();
	protected int maxParticles;
	protected bool isEmitting;
	protected float emitCredit;

	public bool IsEmitting { get { return isEmitting; } }
	public int ParticleCount { get { return particles.Count; } }

	public void AcceptStart(int _maxParticles)
	{
		// Existing particles stay; a lower cap only holds back new emission until enough of them
		// expire.
		maxParticles = _maxParticles;
		isEmitting = true;
	}

	public void AcceptEnd()
	{
		isEmitting = false;
		emitCredit = 0f;
		for (int i = 0; i < particles.Count; i++)
		{
			if (particles[i].rect != null)
			{
				Destroy(particles[i].rect.gameObject);
			}
		}
		particles.Clear();
	}

	protected void emit()
	{
		// Falls back to this object's RectTransform; with neither, bounds is empty and every
		// particle starts at (0, 0).
		RectTransform field = area != null ? area : transform as RectTransform;
		Rect bounds = field != null ? field.rect : new Rect(0f, 0f, 0f, 0f);

		Particle particle = new Particle();
		particle.position = new Vector2(Random.Range(bounds.xMin, bounds.xMax), Random.Range(bounds.yMin, bounds.yMax));
		float angle = Random.Range(0f, Mathf.PI * 2f);
		particle.velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(speedRange.x, speedRange.y);
		particle.lifeLeft = Random.Range(lifetimeRange.x, lifetimeRange.y);
		// Without a template the particle is still tracked and counts toward the cap, but nothing
		// is shown for it.
		if (pfb_particle != null)
		{
			particle.rect = Instantiate(pfb_particle);
			particle.rect.SetParent(field != null ? field : transform, false);
			particle.rect.anchoredPosition = particle.position;
		}
		particles.Add(particle);
	}

	protected void Update()
	{
		float deltaTime = Time.deltaTime;
		// Walks backwards so that RemoveAt doesn't skip the element after a removed one.
		for (int i = particles.Count - 1; i >= 0; i--)
		{
			Particle particle = particles[i];
			particle.lifeLeft -= deltaTime;
			if (particle.lifeLeft <= 0f)
			{
				if (particle.rect != null)
				{
					Destroy(particle.rect.gameObject);
				}
				particles.RemoveAt(i);
				continue;
			}
			particle.position += particle.velocity * deltaTime;
			if (particle.rect != null)
			{
				particle.rect.anchoredPosition = particle.position;
			}
		}

		if (!isEmitting)
		{
			return;
		}
		// For example, emitRate 20 at a deltaTime of 0.016 adds 0.32 credit, so a particle appears
		// every third or fourth frame; a 0.1 s frame adds 2 and emits two.
		emitCredit += emitRate * deltaTime;
		while (emitCredit >= 1f && particles.Count < maxParticles)
		{
			emitCredit -= 1f;
			emit();
		}
		// Dropping the credit while full prevents a burst of catch-up particles when slots free;
		// with a cap of zero or less, the credit is reset every frame.
		if (particles.Count >= maxParticles)
		{
			emitCredit = 0f;
		}
	}
}
