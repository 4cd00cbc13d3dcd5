/*
 * While the laser man is windy, each particle waits, jumps to a point on x half of distance behind
 * him, and streaks right across distance. Update starts this loop when the wind begins and stops
 * all coroutines when it ends. The y and z positions are randomized once in Start.
 */
using System.Collections;
using System.Collections.Generic;
using LaserMan;
using UnityEngine;

public class WindParticle : MonoBehaviour
{
    public TrailRenderer trail;
    public float speed = 1;
    public float width;
    public float distance;
    public float waitVariance;
    float startX;
    float endX;
    bool isRunning;

    public float minZ;
    public float maxZ;
    public float minY;
    public float maxY;

    void Start()
    {
        transform.position = new Vector3(0, Random.Range(minY, maxY), Random.Range(minZ, maxZ));

        trail.widthMultiplier = width;
    }

    // Update is called once per frame
    void Update()
    {
        if(!isRunning && Interactor.i.laserMan.isWindy)
        {
            StartCoroutine(ParticleLoop());
            isRunning = true;
        }

        if(isRunning && !Interactor.i.laserMan.isWindy)
        {
            StopAllCoroutines();
            isRunning = false;
        }
    }

    IEnumerator ParticleLoop()
    {
        // Waiting at least trail.time lets the previous streak fade before the particle moves.
        yield return new WaitForSeconds(trail.time + Random.Range(0, waitVariance));

        // With the man at x 10 and distance 20, the streak runs from 0 to 20.
        startX = Interactor.i.laserMan.transform.position.x - distance * 0.5f;
        endX = startX + distance;

        //Move to start position
        trail.enabled = false;
        // The trail is turned off around this jump so no line is drawn from the old position.
        transform.position = new Vector3(startX, transform.position.y, transform.position.z);
        trail.enabled = true;

        while(transform.position.x < endX)
        {
            transform.position += Vector3.right * speed * Time.deltaTime;
            yield return null;
        }

        // Each pass starts a fresh coroutine, which StopAllCoroutines in Update also cancels.
        StartCoroutine(ParticleLoop());
    }
}
