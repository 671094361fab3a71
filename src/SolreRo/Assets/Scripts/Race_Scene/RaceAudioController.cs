/*
 * Plays positional race car sounds when cars fire events and runs a per-frame loop over the
 * registered cars. Set must come first: it stores the array the loop reads and subscribes the
 * handlers to each car. StartCarsAudioTracking then launches the loop as a coroutine, and
 * StopCarsAudioTracking ends it through the saved handle.
 */
using UnityEngine;
using System.Collections;

public class RaceAudioController : MonoBehaviour
{
    protected CarStatusController[] cars;
    protected Coroutine currentCarsAudioTracking;


    protected void trackCarAudio(CarStatusController _car)
    {

    }

    protected IEnumerator carsAudioTracking()
    {
        float timePassed = 0f;
        while (true)
        {
            for (int a = 0; a < cars.Length; a++)
            {
                trackCarAudio(cars[a]);
            }
            // Yielding null resumes the loop once per frame, so every stored car is visited each
            // frame until the coroutine is stopped.
            yield return null;
            timePassed += Time.deltaTime;
        }
    }

    public void StartCarsAudioTracking()
    {
        // Each start overwrites the saved handle, so a later stop ends only the most recent loop.
        currentCarsAudioTracking = StartCoroutine(carsAudioTracking());
    }

    public void StopCarsAudioTracking()
    {
        StopCoroutine(currentCarsAudioTracking);
    }


    protected void handleCarOnTurnOn(CarStatusController _car)
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_Car_On, _car.transform.position);
    }
    protected void handleCarOnTurnOff(CarStatusController _car)
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_Car_Off, _car.transform.position);

    }

    protected void handleOnCarStatusChanged(CarStatusController _car, CarStatus _status, float _value)
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_Car_Off, _car.transform.position);
    }

    protected void handelOnCarSpeedChanged(CarStatusController _car, float _speed)
    {

    }

    public void Set(CarStatusController[] _cars)
    {
        cars = _cars;
        // Handlers are added without removing earlier ones, so calling Set again with the same
        // cars subscribes each handler twice.
        for (int a = 0; a < _cars.Length; a++)
        {
            _cars[a].OnTurnOn += handleCarOnTurnOn;
            _cars[a].OnTurnOff += handleCarOnTurnOff;
            _cars[a].OnCarStatusChanged += handleOnCarStatusChanged;
            _cars[a].OnCarSpeedChanged += handelOnCarSpeedChanged;
        }
    }
}
