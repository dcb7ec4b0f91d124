using UnityEngine;

public class FingerEulerController : MonoBehaviour
{
    // рассчитанная скорость при перетаскивании
    private Vector3 speed = Vector3.zero;
    // начальное положение камеры
    private Vector3 startEuler = Vector3.zero;
    // начальное положение пальца
    private Vector2 startFinger = Vector2.zero;
    // текущее положение пальца
    private Vector2 currentFinger = Vector2.zero;
    // значение в предыдущий кадр для расчета скорости
    private Vector2 previewValue;

    public int touchCount = 0;

    // настройки свойств
    public float anglesPerPixels = 0.1f; // количество пикселей, соответствующее 1 углу. 
    [Range(0f, 1f)]
    public float inertiaMoreSpeed = 1f; // проценты слияния текущей скорости со скоростью пальца, когда скорость пальца больше
    [Range(0f, 1f)]
    public float inertiaLessSpeed = 0.5f; // проценты слияния текущей скорости со скоростью пальца, когда скорость пальца меньше
    [Range(0f, 1f)]
    public float inertiaSpeed = 0.1f; // проценты слияния текущей скорости после отпускания пальца
    [Range(0f, 180f)]
    public float verticalAngleView = 120f;           // максимальный диапазон вращения по вертикали

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        updateInput();
        updateRotation();
    }
    private void updateInput()
    {
        if (Input.touchCount > 0)
        {
            if (touchCount == 0)
            {
                // сохраняем начальные значения
                touchCount = Input.touchCount;
                startFinger = Input.touches[0].position;
                // The drag is recomputed from this start rotation every frame instead of
                // accumulating, so per-frame rounding never builds up.
                startEuler = transform.localRotation.eulerAngles;
                previewValue = Vector2.zero;


            }
        }
        else
        {
            if (touchCount != 0)
            {
                // сохраняем начальные значения
                touchCount = 0;
                startEuler = transform.localRotation.eulerAngles;
                startFinger = Vector2.zero;
                previewValue = Vector2.zero;
            }
        }
        if (touchCount > 0)
        {
            currentFinger = Input.touches[0].position;
        }
    }

    private void updateRotation()
    {

        // если палец касается - считаем угол
        if (touchCount > 0)
        {
            // Horizontal drag yaws and vertical drag pitches, inverted; at 0.1 a 100-pixel drag
            // gives 10°.
            Vector2 euler = new Vector2(-((currentFinger - startFinger).y * anglesPerPixels),
                                         (currentFinger - startFinger).x * anglesPerPixels);
            Vector3 testSpeed = Vector3.zero;

            // считаем угол и прибавляем к начальному вращению
            transform.localRotation = 
                Quaternion.Euler(new Vector3(startEuler.x, startEuler.y, startEuler.z)) * 
                Quaternion.Euler(new Vector3(0, euler.y, 0));
            // Pitch goes on after yaw, about the camera's own X axis, so no roll is added.
            transform.Rotate(new Vector3(euler.x, 0f, 0f));
            
            // считаем скорость, на случай, если палец отпустит - для инерции
            testSpeed = euler - previewValue;
            previewValue = euler;

            clampRotation();

            // Vector3.Lerp clamps t to 0..1, so with inertiaMoreSpeed at 1 a faster finger is
            // taken at once.
            if (testSpeed.magnitude > speed.magnitude)
            {
                // если скорость изменилась в лучшую сторону - моментально присболичиваемся к ней
                speed = Vector3.Lerp(speed,
                                     testSpeed, (inertiaMoreSpeed + ScrollController.getLerpFPSDelta(inertiaMoreSpeed, 0.016f)));
            }
            else
            {
                // если скорость уменьшилась - медленно присболичиваемся к ней
                speed = Vector3.Lerp(speed,
                                     testSpeed, (inertiaLessSpeed + ScrollController.getLerpFPSDelta(inertiaLessSpeed, 0.016f)));
            }

            string debugMessage = "Vertical axis is not on ZY plane. X = " + transform.up.x.ToString("f2");
            if (Mathf.Abs(transform.up.x) > 0.01f)
            {
                Debug.Log(debugMessage);
            }
        }
        else
        {
            // инерция сил упругости на пружинке
            if (speed.magnitude > 0.1f)
            {
                Vector2 euler = speed;
                // считаем угол и прибавляем к начальному вращению
                transform.localRotation *=
                    Quaternion.Euler(new Vector3(0, euler.y, 0));
                transform.Rotate(new Vector3(euler.x, 0f, 0f));

                clampRotation();

                speed = Vector2.Lerp(speed,
                                     Vector2.zero, (inertiaSpeed + ScrollController.getLerpFPSDelta(inertiaSpeed, 0.016f)));
                // Snaps to zero below the same 0.1 threshold so the spin ends instead of creeping.
                if (speed.magnitude < 0.1f)
                {
                    speed = Vector2.zero;
                }
            }
        }
    }


    public void clampRotation()
    {
        // Cosine of half the allowed range, e.g. 120 gives cos 60° = 0.5; up.y below this means
        // the camera is tilted too far.
        float val = Mathf.Cos(Mathf.Deg2Rad * (verticalAngleView / 2f));

        if (transform.up.y < val)
        {
            float rotateAngle = (Mathf.Acos(transform.up.y) * Mathf.Rad2Deg) - (verticalAngleView / 2f);
            // Rotates back by the overshoot beyond half the range; the up.z sign picks the tilt
            // direction. With 120, up.y = 0.34 (about 70°) turns back by 10°.
            transform.Rotate(new Vector3(-rotateAngle * (transform.up.z > 0f ? 1 : -1), 0f, 0f));
        } 
    }
}
