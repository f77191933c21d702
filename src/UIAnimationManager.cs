/*
 * Wraps DOTween calls into ready-made UI and camera animations, exposed by one persistent manager
 * that is created on first use if none exists. Most methods build a tween or sequence on the given
 * object's transform, CanvasGroup or Graphic. They attach the optional callback through OnComplete
 * and return the tween, so callers can chain, await or kill it. The card and card-selection
 * methods start a sequence and return nothing. Open and fade-in methods reset the start value
 * before tweening, while close and fade-out methods animate from the current value. The two camera
 * methods work as a pair: the selection move attaches an OriginalPositionHolder with the camera's
 * starting position, and the return move reads that holder and destroys it on completion.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// UI动画管理器，负责处理游戏中的界面动画效果
/// </summary>
public class UIAnimationManager : MonoBehaviour
{
    // 单例实例
    private static UIAnimationManager _instance;
    /// <summary>
    /// Reading this while no instance exists builds a new GameObject carrying the manager.
    /// AddComponent runs Awake at once, and Awake already stores the instance, so the assignment
    /// below writes the same reference again.
    /// </summary>
    public static UIAnimationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("UIAnimationManager");
                _instance = go.AddComponent<UIAnimationManager>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys the GameObject of any later
    /// copy, whether that copy sits in a scene or comes from Instance. The DOTween capacity call
    /// below runs on every Awake, including a duplicate's, because Destroy only takes effect at the
    /// end of the frame.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
        
        // 初始化DOTween
        DOTween.SetTweensCapacity(500, 50);
    }

    /// <summary>
    /// 播放面板开启动画
    /// </summary>
    /// <param name="panel">面板对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayPanelOpenAnimation(GameObject panel, float duration = 0.5f, Ease ease = Ease.OutBack, System.Action onComplete = null)
    {
        // Forcing zero first means a panel reopened in the middle of closing still grows from
        // nothing rather than from its partly shrunk scale.
        panel.transform.localScale = Vector3.zero;
        Tween tween = panel.transform.DOScale(Vector3.one, duration).SetEase(ease);
        
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }

    /// <summary>
    /// 播放面板关闭动画
    /// </summary>
    /// <param name="panel">面板对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayPanelCloseAnimation(GameObject panel, float duration = 0.5f, Ease ease = Ease.InBack, System.Action onComplete = null)
    {
        // No start value is set, so the shrink begins at the current scale. The panel stays active
        // at scale zero afterwards, unlike the card-selection close, which deactivates it.
        Tween tween = panel.transform.DOScale(Vector3.zero, duration).SetEase(ease);
        
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }

    /// <summary>
    /// 播放按钮点击动画
    /// </summary>
    /// <param name="button">按钮对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ignoreTimeScale">是否忽略时间缩放</param>
    public Tween PlayButtonClickAnimation(GameObject button, float duration = 0.1f, bool ignoreTimeScale = false)
    {
        // The two halves share the duration. With the default 0.1 s, the button shrinks to 0.9
        // over 0.05 s and returns to 1 over the next 0.05 s, so the sequence lasts 0.1 s.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(button.transform.DOScale(0.9f, duration / 2));
        sequence.Append(button.transform.DOScale(1f, duration / 2));
        if (ignoreTimeScale)
        {
            // Runs the sequence on unscaled time, so the click still animates while Time.timeScale
            // is 0, for example on a paused screen.
            sequence.SetUpdate(true);
        }
        return sequence;
    }

    /// <summary>
    /// 播放淡入动画
    /// </summary>
    /// <param name="canvasGroup">CanvasGroup组件</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayFadeInAnimation(CanvasGroup canvasGroup, float duration = 0.3f, System.Action onComplete = null)
    {
        canvasGroup.alpha = 0f;
        Tween tween = canvasGroup.DOFade(1f, duration);
        
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }

    /// <summary>
    /// 播放淡出动画
    /// </summary>
    /// <param name="canvasGroup">CanvasGroup组件</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayFadeOutAnimation(CanvasGroup canvasGroup, float duration = 0.3f, System.Action onComplete = null)
    {
        // Fades from whatever alpha the group currently has. Only the fade-in forces a start value
        // of 0.
        Tween tween = canvasGroup.DOFade(0f, duration);
        
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }

    /// <summary>
    /// 播放缩放动画
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="targetScale">目标缩放</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayScaleAnimation(GameObject target, Vector3 targetScale, float duration = 0.3f, Ease ease = Ease.OutQuad, System.Action onComplete = null)
    {
        // The target scale is absolute, not a multiplier: passing Vector3.one restores normal size
        // whatever the current scale is.
        Tween tween = target.transform.DOScale(targetScale, duration).SetEase(ease);
        
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }

    /// <summary>
    /// 播放抖动动画
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="strength">抖动强度</param>
    /// <param name="vibrato">振动次数</param>
    /// <param name="randomness">随机度</param>
    /// <param name="ease">动画曲线</param>
    public Tween PlayShakeAnimation(GameObject target, float duration = 0.3f, float strength = 5f, int vibrato = 10, float randomness = 90f, Ease ease = Ease.OutElastic)
    {
        // The two fixed arguments turn off snapping to whole values and turn on fade-out, so the
        // shake weakens towards the end. Strength 5 applies on every axis in position units.
        return target.transform.DOShakePosition(duration, strength, vibrato, randomness, false, true)
            .SetEase(ease);
    }

    /// <summary>
    /// 播放旋转动画
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="endValue">旋转终值</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    public Tween PlayRotateAnimation(GameObject target, Vector3 endValue, float duration = 0.5f, Ease ease = Ease.OutQuad)
    {
        // FastBeyond360 allows turns past a full circle, so an end value of (0, 0, 720) spins the
        // object twice instead of treating 720 as 0.
        return target.transform.DORotate(endValue, duration, RotateMode.FastBeyond360)
            .SetEase(ease);
    }

    /// <summary>
    /// 播放闪烁动画
    /// </summary>
    /// <param name="target">目标图像</param>
    /// <param name="endValue">目标颜色</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="loops">循环次数</param>
    public Tween PlayFlashAnimation(Graphic target, Color endValue, float duration = 0.5f, int loops = 1)
    {
        // The colour is captured before the tween starts. Each requested loop becomes a Yoyo pair,
        // there and back, so loops = 1 with 0.5 s reaches endValue after 0.5 s and returns after
        // 1.0 s. The captured colour is then written back to undo any drift.
        Color startColor = target.color;
        return target.DOColor(endValue, duration)
            .SetLoops(loops * 2, LoopType.Yoyo)
            .OnComplete(() => target.color = startColor);
    }

    /// <summary>
    /// 播放移动动画
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="endValue">移动终值</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    public Tween PlayMoveAnimation(GameObject target, Vector3 endValue, float duration = 0.5f, Ease ease = Ease.OutQuad)
    {
        // Moves in world space, so a UI element under a Canvas is driven by its world position,
        // not its anchored position.
        return target.transform.DOMove(endValue, duration)
            .SetEase(ease);
    }

    /// <summary>
    /// 创建序列动画
    /// </summary>
    public Sequence CreateSequence()
    {
        // Returns an empty sequence with no ease, loops or callback set, for callers to fill with
        // their own steps.
        return DOTween.Sequence();
    }

    /// <summary>
    /// 停止对象的所有动画
    /// </summary>
    /// <param name="target">目标对象</param>
    /// <param name="complete">是否直接完成当前动画</param>
    public void KillTweens(GameObject target, bool complete = false)
    {
        // Matches tweens by target. Only tweens whose target is this transform are killed; fades
        // on a CanvasGroup and colour tweens on a Graphic have other targets. With complete set to
        // true, the matched tweens jump to their end values first.
        DOTween.Kill(target.transform, complete);
    }
    
    /// <summary>
    /// 播放卡牌选择界面打开动画
    /// </summary>
    /// <param name="panel">面板对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="onComplete">完成回调</param>
    public void PlayCardSelectionPanelOpenAnimation(GameObject panel, float duration = 0.5f, System.Action onComplete = null)
    {
        // 确保面板是激活的
        panel.SetActive(true);
        
        // 初始化面板状态
        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            // Added when absent so the joined fade has a component to drive. The component stays
            // on the panel afterwards.
            canvasGroup = panel.AddComponent<CanvasGroup>();
        }
        
        // 创建序列动画
        Sequence sequence = DOTween.Sequence();
        
        // 缩放动画
        panel.transform.localScale = Vector3.zero;
        // With the default 0.5 s, the scale runs 0.35 s and the joined fade starts with it and
        // ends at 0.25 s, so the panel is fully opaque before it finishes growing. The sequence
        // and callback end at 0.35 s.
        sequence.Append(panel.transform.DOScale(Vector3.one, duration * 0.7f).SetEase(Ease.OutBack));
        
        // 淡入动画
        canvasGroup.alpha = 0;
        sequence.Join(canvasGroup.DOFade(1, duration * 0.5f).SetEase(Ease.OutQuad));
        
        // 结束时执行回调
        if (onComplete != null)
        {
            sequence.OnComplete(() => onComplete());
        }
    }
    
    /// <summary>
    /// 播放卡牌选择界面关闭动画
    /// </summary>
    /// <param name="panel">面板对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="onComplete">完成回调</param>
    public void PlayCardSelectionPanelCloseAnimation(GameObject panel, float duration = 0.5f, System.Action onComplete = null)
    {
        // 初始化面板状态
        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            // Added when absent so the joined fade below has a component to drive.
            canvasGroup = panel.AddComponent<CanvasGroup>();
        }
        
        // 创建序列动画
        Sequence sequence = DOTween.Sequence();
        
        // 缩放动画
        sequence.Append(panel.transform.DOScale(Vector3.zero, duration * 0.5f).SetEase(Ease.InBack));
        
        // 淡出动画
        sequence.Join(canvasGroup.DOFade(0, duration * 0.3f).SetEase(Ease.InQuad));
        
        // 结束时执行回调
        sequence.OnComplete(() => 
        {
            // 禁用面板
            panel.SetActive(false);
            
            // 执行回调
            if (onComplete != null)
            {
                // With the default 0.5 s, the shrink takes 0.25 s and the fade 0.15 s from the
                // same start. The panel is deactivated, and then this callback runs, after 0.25 s,
                // once it has fully shrunk.
                onComplete();
            }
        });
    }
    
    /// <summary>
    /// 播放卡牌添加动画
    /// </summary>
    /// <param name="cardObject">卡牌对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="onComplete">完成回调</param>
    public void PlayCardAddAnimation(GameObject cardObject, float duration = 0.5f, System.Action onComplete = null)
    {
        // 创建序列动画
        Sequence sequence = DOTween.Sequence();
        
        // 摆动动画
        sequence.Append(cardObject.transform.DORotate(new Vector3(0, 0, 10), duration * 0.4f).SetEase(Ease.OutQuad));
        // The card tilts 10 degrees and back, each half taking 40% of the duration. With 0.5 s,
        // that is 0.2 s out and 0.2 s back.
        sequence.Append(cardObject.transform.DORotate(Vector3.zero, duration * 0.4f).SetEase(Ease.InOutQuad));
        
        // 颜色闪烁
        Image cardImage = cardObject.GetComponent<Image>();
        if (cardImage != null)
        {
            Color originalColor = cardImage.color;
            Color flashColor = new Color(1f, 1f, 1f, originalColor.a);
            // Join places the flash at the start of the last appended step, the return tilt, so
            // with 0.5 s it runs from 0.2 s to 0.4 s. The flash keeps the original alpha so only
            // the tint changes.
            sequence.Join(cardImage.DOColor(flashColor, duration * 0.4f).SetEase(Ease.OutQuad));
            // Appended after the tilt, so the colour returns from 0.4 s to 0.6 s.
            sequence.Append(cardImage.DOColor(originalColor, duration * 0.4f).SetEase(Ease.InQuad));
        }
        
        // 淡入效果
        CanvasGroup canvasGroup = cardObject.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = cardObject.AddComponent<CanvasGroup>();
        }
        // The card starts half transparent on each call, whatever its earlier alpha was.
        canvasGroup.alpha = 0.5f;
        // This joins at the start of the last appended step. With an Image and 0.5 s, the fade
        // runs from 0.4 s to 0.7 s, which makes the whole sequence 0.7 s. Without an Image, it
        // joins the return tilt at 0.2 s and ends at 0.5 s.
        sequence.Join(canvasGroup.DOFade(1, duration * 0.6f).SetEase(Ease.OutQuad));
        
        // 结束时执行回调
        if (onComplete != null)
        {
            sequence.OnComplete(() => onComplete());
        }
    }
    
    /// <summary>
    /// 播放卡牌移除动画
    /// </summary>
    /// <param name="cardObject">卡牌对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="onComplete">完成回调</param>
    public void PlayCardRemoveAnimation(GameObject cardObject, float duration = 0.4f, System.Action onComplete = null)
    {
        // 创建序列动画
        Sequence sequence = DOTween.Sequence();
        
        // 旋转动画
        sequence.Append(cardObject.transform.DORotate(new Vector3(0, 0, -15), duration * 0.5f).SetEase(Ease.InQuad));
        
        // 缩小消失效果
        sequence.Join(cardObject.transform.DOScale(Vector3.zero, duration).SetEase(Ease.InBack));
        
        // 淡出效果
        CanvasGroup canvasGroup = cardObject.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = cardObject.AddComponent<CanvasGroup>();
        }
        // All three steps start together. With the default 0.4 s, the tilt to -15 degrees takes
        // 0.2 s, the fade 0.28 s and the shrink the full 0.4 s, so the callback runs after 0.4 s.
        sequence.Join(canvasGroup.DOFade(0, duration * 0.7f).SetEase(Ease.InQuad));
        
        // 结束时执行回调
        if (onComplete != null)
        {
            sequence.OnComplete(() => onComplete());
        }
    }
    
    /// <summary>
    /// 播放弹窗打开动画
    /// </summary>
    /// <param name="popup">弹窗对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayPopupOpenAnimation(GameObject popup, float duration = 0.5f, Ease ease = Ease.OutBack, System.Action onComplete = null)
    {
        // 重置到初始大小
        popup.transform.localScale = Vector3.zero;
        
        // 创建缩放动画
        Tween tween = popup.transform.DOScale(Vector3.one, duration).SetEase(ease);
        
        // 完成回调
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }
    
    /// <summary>
    /// 播放弹窗关闭动画
    /// </summary>
    /// <param name="popup">弹窗对象</param>
    /// <param name="duration">动画持续时间</param>
    /// <param name="ease">动画曲线</param>
    /// <param name="onComplete">完成回调</param>
    public Tween PlayPopupCloseAnimation(GameObject popup, float duration = 0.5f, Ease ease = Ease.InBack, System.Action onComplete = null)
    {
        // 创建缩放动画
        Tween tween = popup.transform.DOScale(Vector3.zero, duration).SetEase(ease);
        
        // 完成回调
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }
    
    /// <summary>
    /// 播放摄像头切换动画
    /// </summary>
    /// <param name="camera">摄像头</param>
    /// <param name="targetPosition">目标位置</param>
    /// <param name="duration">持续时间</param>
    /// <param name="ease">缓动类型</param>
    /// <param name="onComplete">完成回调</param>
    /// <returns>返回Tween动画对象</returns>
    public Tween PlayCameraSelectionAnimation(Camera camera, Vector3 targetPosition, float duration = 1.0f, Ease ease = Ease.InOutQuad, System.Action onComplete = null)
    {
        // 保存原始位置
        Vector3 originalPosition = camera.transform.position;
        
        // 存储原始位置，以便之后恢复
        OriginalPositionHolder positionHolder = camera.gameObject.GetComponent<OriginalPositionHolder>();
        // A second selection before a return reuses the one holder, which keeps the position from
        // before the first selection, so the return path always finds it.
        if (positionHolder == null)
        {
            // A holder is created and filled only when none exists. The recorded value is the
            // world position at the moment of the first selection.
            positionHolder = camera.gameObject.AddComponent<OriginalPositionHolder>();
            positionHolder.originalPosition = originalPosition;
        }
        
        // 使用DOTween动画将摄像头移动到目标位置
        var tween = camera.transform.DOMove(targetPosition, duration)
            .SetEase(ease);
            
        // 添加完成回调
        if (onComplete != null)
        {
            tween.OnComplete(() => onComplete());
        }
        
        return tween;
    }
    
    /// <summary>
    /// 播放摄像头返回到原始位置的动画
    /// </summary>
    /// <param name="camera">摄像头</param>
    /// <param name="duration">持续时间</param>
    /// <param name="ease">缓动类型</param>
    /// <param name="onComplete">完成回调</param>
    /// <returns>返回Tween动画对象</returns>
    public Tween PlayCameraReturnAnimation(Camera camera, float duration = 0.8f, Ease ease = Ease.InOutQuad, System.Action onComplete = null)
    {
        // 获取存储的原始位置
        OriginalPositionHolder positionHolder = camera.gameObject.GetComponent<OriginalPositionHolder>();
        if (positionHolder == null)
        {
            Debug.LogWarning("找不到摄像头的原始位置信息");
            // Callers get null, not a tween, when no selection was recorded, so chaining on the
            // result needs a null check.
            return null;
        }
        
        // 使用DOTween动画将摄像头移动回原始位置
        var tween = camera.transform.DOMove(positionHolder.originalPosition, duration)
            .SetEase(ease);
            
        // 添加完成回调，并在动画结束后销毁位置持有器
        if (onComplete != null)
        {
            tween.OnComplete(() => 
            {
                // The holder is removed before the caller's callback runs. The next selection then
                // records a fresh starting position. If the tween is killed without completing,
                // this does not run and the old position stays.
                Destroy(positionHolder);
                onComplete();
            });
        }
        else
        {
            // Same cleanup when no callback is given, so a completed return always leaves the
            // camera without a holder.
            tween.OnComplete(() => Destroy(positionHolder));
        }
        
        return tween;
    }
}

/// <summary>
/// 用于存储摄像头原始位置的组件
/// </summary>
public class OriginalPositionHolder : MonoBehaviour
{
    /// <summary>
    /// World-space position read from transform.position when a selection first starts. The return
    /// tween moves the camera back to it.
    /// </summary>
    public Vector3 originalPosition;
}
