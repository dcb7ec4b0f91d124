using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// Pages laid side by side, moved by a fractional pageIndex through dragging, springs or a magnet
/// target, with a fade/scale show and hide.
/// </summary>
public class CustomSlider : MonoBehaviour
{
    public CustomSlider nextSlider;

    // пропускать ввод пользователя
    public bool ignoreInput;

    // настройки анимационных методик (свойства)
    [Tooltip("Флаг. Может ли перетягивание влево первой чтраницы закрыть плавно слайдер. bool")]
    public bool useStartExitPage = false;
    [Tooltip("Флаг. Может ли последняя страница закрыть плавно слайдер. bool")]
    public bool useExitPage = true;
    [Tooltip("Скорость перелистывания. Используется в Math.Lerp и лежит в пределах от 0(никогда) до 1(моментально)). float")]
    public float springForce = 0.9f;
    [Tooltip("Значение, которое прибавляется, чтобы перелистнуть. Измеряется в страницах и должно лежать в пределах от 0(много двигать) до 0.5(чуть-чуть двигать). float")]
    public float overSwipeValue = 0.49f;
    [Tooltip("Скорость перелистывания на определенную страницу. Используется в gotoPage(), а там в Math.Lerp и лежит в пределах от 0(никогда) до 1(моментально)). float")]
    public float magnitForce = 0.9f;
    [Tooltip("Скорость появления(исчезновения) слайдера. Используется в Math.Lerp и лежит в пределах от 0(никогда) до 1(моментально)). float")]
    public float showSpeed = 0.9f;
    float iosSpeedAmplifier = 2f;
    [Tooltip("Миниимальная скорость перемещения пальца (по модулю). Измеряется в страниц в секунду. Необходима для расчета помощи при перелистывании страниц. float")]
    public float wantSpeedThreshold = 1f;

    public float indexThreshold = 0.01f;
    public float showThreshold = 0.01f;


    // цветовая амплификация
    [Tooltip("Если нужно отображать слайдер как бы полупрозрачно. float")]
    public float alphaAmplifier = 1f;
    /// <summary>
    /// The last amplifier applied; Update reapplies the effect when alphaAmplifier differs.
    /// </summary>
    float _alphaAmplifier = 1f;

    // является ли слайдер основным экраном (его единственный аттрибут - сохранение при показе PlayerPrefs.SetInt("not_first_launch", 1) )
    // т.е. также сравнение с 0. первый запуск = 0. 
    public bool mainSlider = true;

    // объект, с которого берется ширина страниц 
    [Tooltip("Объект, с которого берется ширина страниц. RectTransform")]
    public RectTransform widthPageObject;
    // объект, внутри которого нужно провести палец для перелистывания
    [Tooltip("Область тыкания. RectTransform")]
    public RectTransform hitTestObject;

    // список страниц, которые будут анимированы
    [Tooltip("Список страниц. RectTransform[]")]
    public RectTransform[] pages;
    // список точек, отражающих текущую страницу
    [Tooltip("Список точек индикаторов. Toggle[]")]
    public Toggle[] dots;

    // индекс, отражающий текущую страницу. может быть дробным, когда идет перелистывание
    [Tooltip("Основное свойство слайдера. Отображает текущую страницу. Обратите внимание, что это значение может принимать промежуточные значения. float")]
    public float pageIndex;
    // предыдущий индекс страницы (используется, чтобы знать, что страница изменилась и перерисовать интерфейс)
    float _pageIndex;
    // насколько быстро изменяется страница. 1 = листаем одну страницу за секунду
    public float indexSpeed;

    // здесь я анализирую,какую страницу хочет пользователь (ту, что с палца?)
    // поэтому при непрерывном перетаскивании, если пользователь опять вернется к предыдущей точке, то скорость не полюбому не уменьшится
    // быстрое же уменьшить нельзя - понапрасну будет спотыкаться
    // поэтому другие классы опрашивают проперти inputWasDetected, чтобы не путаться об быстром перелистывании
    [HideInInspector]
    public bool inputWasDetected;
    // черновая скорость, снимаемая с паыльца
    [Tooltip("Это свойство отбражается здесь для отладки. Вообще оно должно быть private. Оно отображает текущую скорость перемешения пальца по экрану. Измеряется в страниц в секунду. float")]
    public float currentRightSpeed;
    // чуть удобнее целочисленный формат для анализа
    [Tooltip("Это свойство отбражается здесь для отладки. Вообще оно должно быть private. Оно отображает текущее направление куда хочет перелистнуть пользователь. OVERSWIPE_DIRECTION")]
    public OVERSWIPE_DIRECTION direction;
    public enum OVERSWIPE_DIRECTION
    {
        WANTS_UNDEFINED = 0,
        WANTS_HOLD = 1,
        WANTS_RIGHT = 2,
        WANTS_LEFT = 3
    }
    // текстовые данные для дебага
    public Text debugDirection;
    public Text debugSpeed;

    // область тыкания
    public Rect hitArea;
    // страница в месте работы
    float inputWasDetectedPage;
    // здесь я анализирую скорость - 
    Vector2 inputWasDetectedPosition; // старая позиция при начале работы
    Vector2 previewPosition; // для вычисления скорости
    float previewRightSpeed; // для определения пользователя

    // флаги "двигатели"
    bool useMagnit;
    // куда нужно перелистнуть, если мы попросили переключить страницу
    float magnitPage;

    // страница, на которую переходим при показе слайдера
    public int onEnablePageIndex;

    // флаги для выключения при дефолтных настройках
    public bool wantsHide, wantsShow;
    public float showEffectValue; // насколько видна
    float showEffectValueTarget; // чтобы пользователь мог свайпом открыть и закрыть

    // группа объектов, которые появляются
    [Tooltip("Группа объектов, которых надо плавно скрыть при появлении слайдера или, соответственно, отобразить при исчезновении слайдера. CanvasGroup[]")]
    public CanvasGroup[] otherGroups;
    // сама группа
    CanvasGroup canvasGroup;
    // масштабировать ли при появлении/исчезновении
    public bool useShowScaling = true;

    // события
    public UnityEvent OnStartShow;
    public UnityEvent OnStartHide;
    public UnityEvent OnEndShow;
    public UnityEvent OnEndHide;

    // блокировка листания
    public int lockPageMinIndex = -10;
    /// <summary>
    /// Any negative value disables a lock; -10 is the unlocked default.
    /// </summary>
    public int lockPageMaxIndex = -10;

    // статический метод для быстрого анимирования скоростей! с поправкой на Time.deltaTime, чтобы работало на разных частотах
    // несколько раз вычисляет значение как будто это видно на разных ФПС ("воронка вероятностей")
    // power - трудно объяснить - процент доли от разницы / за один кадр при 60 кадр/сек. значит, если тебе она равна 1 при ФПС = 60, то ФПС = 120, то для анимации замени на 0.5. Чтобы заменять дельта-тайм.
    public static float getLerpFPSDelta(float power, float fixedDeltaTime = 0.016f)
    {
        // Returns 0 at the reference step of 0.016 s and for shorter frames. For a 0.032 s frame
        // with power 0.9 it returns 0.9 × 0.1 = 0.09, so a lerp factor of 0.9 becomes 0.99, as if
        // two frames passed. Mathf.Lerp clamps a sum above 1.
        float value = 0f;
        float deltaValue = 0f;

        for (float time = Time.deltaTime / fixedDeltaTime; time > 0f; time -= 1f)
        {
            deltaValue = (1f - deltaValue) * (power);
            if (time < 1f) // дробная часть
            {
                deltaValue *= time;
            }
            value += deltaValue;
        }
        // так достигается приближенность к нуль-разнице
        return Mathf.Max(0f, value - power);
    }
    public void discardNextSlider()
    {
        nextSlider = null;
    }
    public void setNextSlider(CustomSlider slider)
    {
        nextSlider = slider;
    }
    public void showNextSlider()
    {
        if (nextSlider != null)
        {
            nextSlider.show();
        }
    }

    // переключить страницу (также возможно как реакция закрыть всю)
    public void ClickNextButton()
    {
        // Reads _pageIndex, the last laid-out value, truncated. On the last page this closes at
        // once: no fade, other groups set back to 1, then OnEndHide.
        if ((int)_pageIndex == pages.Length - 1)
        {
            if (gameObject.activeSelf)
            {
                for (int i = 0; i < otherGroups.Length; i++)
                {
                    otherGroups[i].alpha = 1f;
                }
                gameObject.SetActive(false);
                wantsHide = false;
                wantsShow = false;

                if (OnEndHide != null)
                {
                    OnEndHide.Invoke();
                }
            }
        }
        else
        {
            gotoNextPage();
        }
    }
    void Start()
    {
        // OnEnable has already called show by now, so this show returns early unless a hide is
        // pending.
        canvasGroup = GetComponent<CanvasGroup>();
        show();
    }

    // Update is called once per frame
    void Update()
    {

        // The show effect only runs while the fade is moving or the amplifier changed.
        if (showEffectValue != showEffectValueTarget || _alphaAmplifier != alphaAmplifier)
        {
            applyShowEffect();
        }

        if (!ignoreInput)
        {
            updateInput();
        }
        
            // Springs and the magnet only act with no drag in progress. A pending magnet target
            // takes priority over springs.
            if (!inputWasDetected) // отпустил палец / не пользуюсь мышью на редакторе
            {

                if (useMagnit)
                {
                    applyMagnit();
                }
                else
                {
                    applySprings();
                }
            }
        
        // Layout is only redone when the index moved since the last layout.
        if (_pageIndex != pageIndex) // индекс изменился
        {
            updateLayout();
        }
    }
    public void previewPageOrExit()
    {
        if (Mathf.Round(pageIndex) < 1f)
        {
            applicationQuit();
        }
        else
        {
            gotoPreviewPage();
        }
    }
    public void applicationQuit()
    {

        Application.Quit();
    }
    void OnEnable()
    {

        show();
    }
    void OnDisable()
    {
        // The next show fades in from fully hidden.
        showEffectValue = 0f;
    }
    public void updateLayout()
    {
        // подсчитать текущую скорость анимации
        indexSpeed = (pageIndex - _pageIndex) * Time.deltaTime / 0.16f; // скорость = (разница между прошлым кадром и этим)*дельта_тайм/дельта_тайм_60_кадров [производная}
        _pageIndex = pageIndex; // для сравнения обновим значение

        if (dots != null && dots.Length > 0)
        {
            // Index 1.6 lights dot 2. Clamping keeps indexes past either end on the first or last
            // dot.
            int current = Mathf.Clamp(Mathf.RoundToInt(pageIndex),0, dots.Length - 1);
            dots[current].isOn = true;
            for(int i = 0; i < dots.Length; i++)
            {
                dots[i].isOn = i == current;
            }
        }

        float pageWidth = widthPageObject.rect.width; // ширина, требуемая для каждой страницы
        // Index 1.3 gives pages 1 and 2 (rounding 0.81 and 1.79). Index 1.0 gives only page 1. At
        // most two pages are active.
        int pageLeft = Mathf.RoundToInt(pageIndex - 0.49f);
        int pageRight = Mathf.RoundToInt(pageIndex + 0.49f);

        for (int i = 0; i < pages.Length; i++)
        {
            if (pages[i] == null)
            {
                Debug.Log("Error CustomSlider pages[" + i +"] == null   pages.Length = " + pages.Length);
                continue;
            }
            // теперь расположим страницы
            pages[i].anchoredPosition3D = new Vector3(-pageIndex * pageWidth + i * pageWidth, 0f, 0f);// корректно отображаем страницы, когда скорость меняется резко

            // Page i sits at (i - pageIndex) × width. With index 1.3 and width 750, page 1 is at
            // -225 and page 2 at 525.
            if (i == pageLeft || i == pageRight) // собственно включаем страницу
            {
                if (!pages[i].gameObject.activeSelf)
                {
                    pages[i].gameObject.SetActive(true);
                }
            }
            else
            {
                if (pages[i].gameObject.activeSelf)
                {
                    pages[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void updateInput()
    {
        // The editor uses the mouse; devices use exactly one touch. Any other touch count ends the
        // drag.
        if (Application.isEditor)
        {
            // джойстик: определяем факт того, что пользователь перетягивает
            if (Input.GetMouseButton(0))
            {
                if (!inputWasDetected)
                {
                    Vector2 eventData = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    // A drag only starts inside hitTestObject. Once started, it continues outside
                    // it.
                    if (!RectTransformUtility.RectangleContainsScreenPoint(hitTestObject, eventData))
                    {
                        return;
                    }
                    // приняли намерение
                    inputWasDetectedPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    previewPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    inputWasDetectedPage = pageIndex;
                    previewRightSpeed = 0f;
                }
                inputWasDetected = true;

                // соответственно, чтобы в этом слайдере больше не использовались эффекты полетов при магните*
                useMagnit = false;

                // текущая дистанция
                Vector2 current = inputWasDetectedPosition - new Vector2(Input.mousePosition.x, Input.mousePosition.y);

                // считаем сколько страниц перелистнулось
                pageIndex = inputWasDetectedPage + ((current.x / Screen.width));

                // Screen widths per frame × 60 is pages per second at 60 fps. 25 px per frame on a
                // 750 px screen gives 2. Dragging left raises pageIndex; a full screen width moves
                // one page.
                float _currentRightSpeed = ((Input.mousePosition.x - previewPosition.x) * 60f / Screen.width);
                // знаки перемножаются одинаковыми только тогда, когда направдение не меняется
                if (Mathf.Abs(_currentRightSpeed) > Mathf.Abs(previewRightSpeed) && _currentRightSpeed * previewRightSpeed > 0)
                {
                    // у меня в проекте случилась проблема. когда я оттягивал палец идеально постоянно, currentSpeed стабилизировался на 
                    // несколько кадров, равное разнице между позициями инпута между кадрами, а при этом fps = 60, следовательно
                    // не включался эффект недолетания - оверсвайпинга. нужно, чтобы он оставался
                    currentRightSpeed = _currentRightSpeed;
                }
                else
                {
                    // сглаживаем
                    currentRightSpeed = Mathf.Lerp(currentRightSpeed, _currentRightSpeed, showSpeed + getLerpFPSDelta(showSpeed));
                }
                previewRightSpeed = currentRightSpeed;

                // The direction comes from the sign of the whole drag since it started, not from
                // the current speed.
                if (Mathf.Abs(currentRightSpeed) > wantSpeedThreshold) // хотим активного перелистывания
                {
                    if (current.x < 0) // вправо - назад
                    {
                        direction = OVERSWIPE_DIRECTION.WANTS_LEFT;
                    }
                    else // влево - вперед
                    {
                        direction = OVERSWIPE_DIRECTION.WANTS_RIGHT;
                    }

                }
                else // хотим остановиться где то (активно/пассивно)
                {
                    direction = OVERSWIPE_DIRECTION.WANTS_HOLD;
                }
                // preview значения
                previewPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            }
            else
            {
                // завершение прокрутки
                if (inputWasDetected)
                {
                    inputWasDetected = false;
                }
            }
            // Past the last page the drag fades the slider. With 3 pages, index 2.4 gives
            // showEffectValue 0.6. Mathf.Max keeps an empty page list from reaching the fade.
            if (useExitPage && pageIndex > Mathf.Max(0, pages.Length - 1))
            {
                showEffectValue = Mathf.Clamp01(pages.Length - pageIndex);
            }
            if (useStartExitPage && pageIndex < 0f)
            {
                showEffectValue = 1f - Mathf.Clamp01(Mathf.Abs(pageIndex));
            }
            if (debugDirection != null)
            {
                debugDirection.text = direction.ToString();
            }
            if (debugSpeed != null)
            {
                debugSpeed.text = currentRightSpeed.ToString("F3");
            }
        }
        else
        {
            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);

                if (!inputWasDetected)
                {
                    //устанавливаем координаты начала движения и берём текущее значения индекса
                    if (!RectTransformUtility.RectangleContainsScreenPoint(hitTestObject, touch.position))
                    {
                        return;
                    }
                    inputWasDetectedPosition = touch.position;
                    previewPosition = touch.position;
                    inputWasDetectedPage = pageIndex;
                    previewRightSpeed = 0f;
                }
                inputWasDetected = true;
                // смотрим разницу между начальной точкой и текущей
                Vector2 current = inputWasDetectedPosition - touch.position;
                // прибавляем разницу, разделенную на ширину экрана, и изменяем текущий индекс
                pageIndex = inputWasDetectedPage + ((current.x / Screen.width));

                float _currentRightSpeed = ((touch.position.x - previewPosition.x) * 60f / Screen.width);
                // знаки перемножаются одинаковыми только тогда, когда направдение не меняется
                if (Mathf.Abs(_currentRightSpeed) > Mathf.Abs(previewRightSpeed) && _currentRightSpeed * previewRightSpeed > 0)
                {
                    currentRightSpeed = _currentRightSpeed;
                }
                else
                {
                    currentRightSpeed = Mathf.Lerp(currentRightSpeed, _currentRightSpeed, showSpeed + getLerpFPSDelta(showSpeed));
                }
                previewRightSpeed = currentRightSpeed;

                if (Mathf.Abs(currentRightSpeed) > wantSpeedThreshold) // хотим активного перелистывания
                {
                    if (current.x < 0) // вправо - назад
                    {
                        direction = OVERSWIPE_DIRECTION.WANTS_LEFT;
                        // Unlike the editor branch, only a fast swipe cancels a pending magnet.
                        // After a slow drag, the magnet resumes on release.
                        useMagnit = false;
                    }
                    else // влево - вперед
                    {
                        direction = OVERSWIPE_DIRECTION.WANTS_RIGHT;
                        useMagnit = false;
                    }

                }
                else // хотим остановиться где то (активно/пассивно)
                {
                    direction = OVERSWIPE_DIRECTION.WANTS_HOLD;
                }
                // сохраняем координаты
                previewPosition = touch.position;
                
            } else
            {
                if (inputWasDetected)
                {
                    inputWasDetected = false;
                }
            }

            // сдвиг -1 при перелистывании
            if (useExitPage && pageIndex > pages.Length - 1)
            {
                showEffectValue = Mathf.Clamp01(pages.Length - pageIndex);
            }
            if (useStartExitPage && pageIndex < 0f)
            {
                showEffectValue = 1f - Mathf.Clamp01(Mathf.Abs(pageIndex));
            }
            if (debugDirection != null)
            {
                debugDirection.text = direction.ToString();
            }
            if (debugSpeed != null)
            {
                debugSpeed.text = currentRightSpeed.ToString("F3");
            }
        }
    }

    public void applySprings()
    {

        // With the default overSwipeValue 0.49, a small push is enough. Index 1.1 wanting right
        // rounds 1.59 to 2; held, it rounds to 1.
        float targetSpring = Mathf.RoundToInt(pageIndex);

        switch (direction)
        {
            case OVERSWIPE_DIRECTION.WANTS_HOLD:     // ХОТЕТ ОСТАТЬСЯ
                targetSpring = Mathf.RoundToInt(pageIndex);
                break;
            case OVERSWIPE_DIRECTION.WANTS_LEFT: // ХОТЕТ ВЛЕВО - НАЗАД
                targetSpring = Mathf.RoundToInt(pageIndex - overSwipeValue);
                break;
            case OVERSWIPE_DIRECTION.WANTS_RIGHT: // ХОТЕТ ВПРАВО - ВПЕРЕД
                targetSpring = Mathf.RoundToInt(pageIndex + overSwipeValue);
                break;
        }

        // пользователь может еще свайпать последующие страницы, но возможность перейти назад блокируется
        // это полезно, чтобы отобразить начальный экран после активнных страниц (как при старте игры)
        targetSpring = Mathf.Clamp(targetSpring, (useStartExitPage ? -1 : 0), Mathf.Max(pages.Length - (useExitPage ? 0 : 1), 0));
        // блокируем интеллектуально
        if (lockPageMinIndex >=0 && lockPageMinIndex <= pages.Length && lockPageMinIndex > targetSpring)
        {
            // The target is first kept within -1 (only with useStartExitPage) and pages.Length
            // (with useExitPage, one past the last page) or pages.Length - 1. Locks apply only
            // within 0 to pages.Length: a min lock raises the target, a max lock lowers it.
            targetSpring = lockPageMinIndex;
        }
        if (lockPageMaxIndex >= 0 && lockPageMaxIndex <= pages.Length && lockPageMaxIndex < targetSpring)
        {
            targetSpring = lockPageMaxIndex;
        }

        // At 60 fps the index covers 90% of the remaining distance per frame with the default
        // springForce. It snaps once within 0.001.
        pageIndex = Mathf.Lerp(pageIndex, targetSpring, Mathf.Clamp01(springForce) + getLerpFPSDelta(springForce));
        if (Mathf.Abs(Mathf.Abs(pageIndex) - Mathf.Abs(targetSpring)) < 0.001f)
        {
            pageIndex = targetSpring;
        }

        // Springing past the last page drives the fade directly. applyShowEffect(float) hides the
        // slider and fires OnEndHide once the value drops below showThreshold.
        if (useExitPage && pageIndex > pages.Length - 1)
        {
            applyShowEffect(Mathf.Clamp01(pages.Length - pageIndex));
        }
        if (useStartExitPage && pageIndex < 0f)
        {
            applyShowEffect(1f - Mathf.Clamp01(Mathf.Abs(pageIndex)));
        }
    }


    public void gotoPageImmediately(int i)
    {
        // инициализируем
        pageIndex = i;
        updateLayout();
    }
    public void gotoPage(int i)
    {
        // No range check here; only the locks in applyMagnit bound the target.
        magnitPage = i;
        useMagnit = true;
        direction = OVERSWIPE_DIRECTION.WANTS_HOLD;
    }

    // перейти на предыдущую страницу
    public void gotoPreviewPage()
    {
        // Clamped to the first and last pages, so it never targets an exit position.
        int prev = Mathf.Clamp(Mathf.RoundToInt(pageIndex - 1f), 0, Mathf.Max(0, pages.Length - 1));
        gotoPage(prev);
    }

    // перейти на следующую страницу
    public void gotoNextPage()
    {
        int next = Mathf.Clamp(Mathf.RoundToInt(pageIndex + 1f), 0, Mathf.Max(0, pages.Length - 1));
        gotoPage(next);
    }

    public void applyMagnit()
    {

        // интеллектуальная блокировка
        if (lockPageMinIndex >= 0 && lockPageMinIndex <= pages.Length && lockPageMinIndex > magnitPage)
        {
            magnitPage = lockPageMinIndex;
        }
        if (lockPageMaxIndex >= 0 && lockPageMaxIndex <= pages.Length && lockPageMaxIndex < magnitPage)
        {
            magnitPage = lockPageMaxIndex;
        }

        pageIndex = Mathf.Lerp(pageIndex, magnitPage, Mathf.Clamp01(magnitForce) + getLerpFPSDelta(magnitForce));
        // The magnet stops within 0.01 without snapping. Springs then settle onto the nearest
        // page.
        if (Mathf.Abs(Mathf.Abs(pageIndex) - Mathf.Abs(magnitPage)) < 0.01f)
        {
            useMagnit = false;
        }
    }

    /// <summary>
    /// Jumps straight to the end state of a pending hide or show, without animation.
    /// </summary>
    public void completeShowOrHide()
    {
        if (wantsHide)
        {
            showEffectValue = 0f;
            applyShowEffect(showEffectValue);
            wantsHide = false;
            wantsShow = false;

            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);

                if (OnEndHide != null)
                {
                    OnEndHide.Invoke();
                }
            }
        }
        else if (wantsShow)
        {
            wantsHide = false;
            wantsShow = false;

            showEffectValue = 1f;
            applyShowEffect(showEffectValue);


        }
    }
    /// <summary>
    /// Show sets wantsShow before activating the object. OnEnable then calls show again, and that
    /// call returns at the early check instead of repeating the show.
    /// </summary>
    [ContextMenu("show")]
    public void show()
    {
        unlockAllPages();
        // A second show while one is pending does nothing but unlock the pages.
        if (!wantsHide && wantsShow) return;
        wantsHide = false;
        wantsShow = true;

        if (mainSlider)
        {
            // mainSlider defaults to true, so every slider that keeps the default writes this key
            // on each show.
            PlayerPrefs.SetInt("not_first_launch", 1);
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        if (canvasGroup == null) { canvasGroup = GetComponent<CanvasGroup>(); }
        // Each show jumps to onEnablePageIndex without animation.
        gotoPageImmediately(onEnablePageIndex);
        showEffectValueTarget = 1f;

        if (OnStartShow != null)
        {
            OnStartShow.Invoke();
        }
    }
    public void setOnEnablePageIndex(int value)
    {
        onEnablePageIndex = value;
    }
    [ContextMenu("hide")]
    public void hide()
    {
        // Hiding only sets the fade target. The object is deactivated and OnEndHide fired when the
        // fade reaches 0.
        if (wantsHide && !wantsShow) return;
        wantsHide = true;
        wantsShow = false;

        showEffectValueTarget = 0f;
        if (OnStartHide != null)
        {
            OnStartHide.Invoke();
        }
    }
    public void applyShowEffect()
    {
        _alphaAmplifier = alphaAmplifier;

        // альфа группы
        if (canvasGroup == null) { canvasGroup = gameObject.AddComponent<CanvasGroup>(); }
        // The group is added when missing, so this check always passes.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = Mathf.Clamp01(showEffectValue) * alphaAmplifier;
            
            for (int i = 0; i < otherGroups.Length; i++)
            {
                otherGroups[i].alpha = 1 - canvasGroup.alpha;
            }
        }

        // эффект приближения/отдаления
        if (useShowScaling)
        {
            // Scale runs from 1.1 when hidden to 1.0 when shown. A value of 0.5 gives alpha 0.5 ×
            // amplifier and scale 1.05.
            GetComponent<RectTransform>().localScale = Vector3.one * (1.1f - 0.1f * Mathf.Clamp01(showEffectValue));
        }

        // в самом конце приближаем showEffectValue к целевому значению
        showEffectValue = Mathf.Lerp(showEffectValue, showEffectValueTarget, Mathf.Clamp01(showSpeed) + getLerpFPSDelta(Mathf.Clamp01(showSpeed)));
        // The step toward the target comes after applying, so what is drawn lags by one step.
        // Within showThreshold the value snaps, and the final alpha is rounded to 0 or the
        // amplifier.
        if (Mathf.Abs(Mathf.Abs(showEffectValue) - Mathf.Abs(showEffectValueTarget)) < showThreshold)
        {
            showEffectValue = showEffectValueTarget;

            // финализация альфа группы!!!
            if (canvasGroup != null)
            {
                canvasGroup.alpha = Mathf.Round(Mathf.Clamp01(showEffectValue)) * alphaAmplifier;

                for (int i = 0; i < otherGroups.Length; i++)
                {
                    otherGroups[i].alpha = 1 - canvasGroup.alpha;
                }
            }
            // эффект приближения/отдаления
            if (useShowScaling)
            {
                GetComponent<RectTransform>().localScale = Vector3.one * (1.1f - 0.1f * Mathf.Round(Mathf.Clamp01(showEffectValue)));
            }

            if (showEffectValueTarget == 0f) // исчезновение
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                    wantsHide = false;
                    wantsShow = false;

                    if (OnEndHide != null)
                    {
                        OnEndHide.Invoke();
                    }
                }
            }
            else // появление
            {
                // While an exit drag is past the last page, the show never completes: the flags
                // stay set and OnEndShow does not fire.
                if (useExitPage && pageIndex > pages.Length - 1)
                {
                    return;
                }
                wantsHide = false;
                wantsShow = false;
                if (OnEndShow != null)
                {
                    OnEndShow.Invoke();
                }
            }
        }
    }
    public void applyShowEffect(float value)
    {
        _alphaAmplifier = alphaAmplifier;

        // альфа группы
        if (canvasGroup == null) { canvasGroup = gameObject.AddComponent<CanvasGroup>(); }
        if (canvasGroup != null)
        {
            canvasGroup.alpha = Mathf.Clamp01(value) * alphaAmplifier;

            for (int i = 0; i < otherGroups.Length; i++)
            {
                otherGroups[i].alpha = 1 - canvasGroup.alpha;
            }
        }

        // эффект приближения/отдаления
        if (useShowScaling)
        {
            GetComponent<RectTransform>().localScale = Vector3.one * (1.1f - 0.1f * Mathf.Clamp01(value));
        }

        if (Mathf.Abs(value) < showThreshold)
        {
            // альфа группы
            if (canvasGroup != null)
            {
                // Uses the given value and leaves showEffectValue alone. Below showThreshold it
                // always deactivates the object and fires OnEndHide.
                canvasGroup.alpha = Mathf.Round(Mathf.Clamp01(value)) * alphaAmplifier;
                for (int i = 0; i < otherGroups.Length; i++)
                {
                    otherGroups[i].alpha = 1 - canvasGroup.alpha;
                }
            }

            // эффект приближения/отдаления
            if (useShowScaling)
            {
                GetComponent<RectTransform>().localScale = Vector3.one * (1.1f - 0.1f * Mathf.Round(Mathf.Clamp01(value)));
            }

                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                    wantsHide = false;
                    wantsShow = false;

                    if (OnEndHide != null)
                    {
                        OnEndHide.Invoke();
                    }
                }
            
        }
    }

    /// <summary>
    /// Locks take effect only for values from 0 to pages.Length. They bound both spring and magnet
    /// targets.
    /// </summary>
    public void lockMinPage(int i)
    {
        lockPageMinIndex = i;
    }
    public void lockMaxPage(int i)
    {
        lockPageMaxIndex = i;
    }
    public void lockPage(int i)
    {
        lockPageMinIndex = i;
        lockPageMaxIndex = i;
    }
    /// <summary>
    /// Every show calls this, so locks last only until the next show.
    /// </summary>
    public void unlockAllPages()
    {
        lockPageMinIndex = -10;
        lockPageMaxIndex = -10;
    }
}
