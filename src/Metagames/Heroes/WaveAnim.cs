/*
 * Animates a wave and level banner made of several RectTransforms, each needing a CanvasGroup.
 * Start captures every element's authored local transform, then ResetAnim hides and offsets them
 * all. StartAnim runs two DOTween sequences that fade, scale, move and rotate the elements back to
 * the captured values. All tween durations are fractions of parentSpeed.
 */
using DG.Tweening;
using Galtenor.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes{
  public class WaveAnim : MonoBehaviour {

    public RectTransform back, top, down, shadow, textWave, backLevel, textLevel;


    /// <summary>
    /// Authored layout captured in Start and used as tween targets.
    /// </summary>
    private defaultTransform backDefault, shadowDefault, backLevelDefault, textLevelDefault, textWaveDefault;
    private defaultTransform topDefault, downDefault;

    /// <summary>
    /// Tween durations divide this value. At 1, scale and move tweens last 0.25s and most fades
    /// about 0.14s.
    /// </summary>
    [HideInInspector] public float parentSpeed = 1;
    public Ease alphaEase = Ease.Linear, elasticEase = Ease.Linear, lineEase = Ease.Linear;

    /// <summary>
    /// Reassigned by the callbacks, so it ends up holding whichever sequence was built last.
    /// </summary>
    public Sequence startSequence;
    private Sequence statusSequence;

    /// <summary>
    /// Snapshot of a transform's local position, rotation and scale. SetParam stores them and
    /// GetParam writes them back.
    /// </summary>
    public struct defaultTransform{
      public Vector3 d_position;
      public Quaternion d_rotation;
      public Vector3 d_scale;
      public void SetParam(Transform parent){
        d_position = parent.localPosition;
        d_rotation = parent.localRotation;
        d_scale = parent.localScale;
      }

      public void GetParam(Transform parent){
        parent.localPosition = d_position;
        parent.localRotation = d_rotation;
        parent.localScale = d_scale;
      }

    }

    /// <summary>
    /// Captures the layout before ResetAnim so the tween targets are the authored values, not the
    /// hidden state.
    /// </summary>
    void Start(){
      backDefault.SetParam(back);
      shadowDefault.SetParam(shadow);
      backLevelDefault.SetParam(backLevel);
      textLevelDefault.SetParam(textLevel);
      textWaveDefault.SetParam(textWave);
      topDefault.SetParam(top);
      downDefault.SetParam(down);
      ResetAnim();
    }

    /// <summary>
    /// Kills running sequences and puts each element in its hidden start pose: zero alpha plus
    /// narrowed scale, lowered position or tilted rotation.
    /// </summary>
    public void ResetAnim(){
      startSequence.Kill();
      statusSequence.Kill();
      var backAlpha = back.GetComponent<CanvasGroup>();
      var topAlpha = top.GetComponent<CanvasGroup>();
      var downAlpha = down.GetComponent<CanvasGroup>();
      var shadowAlpha = shadow.GetComponent<CanvasGroup>();
      var textWaveAlpha = textWave.GetComponent<CanvasGroup>();
      var backLevelAlpha = backLevel.GetComponent<CanvasGroup>();
      var textLevelAlpha = textLevel.GetComponent<CanvasGroup>();
      backAlpha.alpha = 0;
      back.localScale = new Vector3(0.4f,1,1);
      shadowAlpha.alpha = 0;
      shadow.localScale = new Vector3(0.4f,1,1);
      textWaveAlpha.alpha = 0;
      textWave.SetLocalPositionY(-16);
      backLevelAlpha.alpha = 0;
      backLevel.localScale = new Vector3(1,0,1);
      textLevelAlpha.alpha = 0;
      textLevel.SetLocalPositionY(-47);
      topAlpha.alpha = 0;
      top.SetLocalRotationEulerZ(50);
      top.SetLocalScale(0.5f);
      downAlpha.alpha = 0;
      down.SetLocalRotationEulerZ(-50);
      down.SetLocalScale(0.5f);
    }

    public void StartAnim(){
      // Both callbacks fire at time 0, and each builds its own sequence.
      startSequence = DOTween.Sequence().AppendCallback(StatusAnim).InsertCallback(0, LevelAnim);
    }

    private void LevelAnim(){
      var backLevelAlpha = backLevel.GetComponent<CanvasGroup>();
      var textLevelAlpha = textLevel.GetComponent<CanvasGroup>();

      // Overwrites startSequence; ResetAnim also kills the sequence StatusAnim built through
      // statusSequence.
      startSequence = DOTween.Sequence()
      .Append(backLevel.DOScaleY(backLevelDefault.d_scale.y,parentSpeed/4).SetEase(elasticEase))
      .Insert(0, backLevelAlpha.DOFade(1,parentSpeed/7).SetEase(alphaEase))
      .Insert(0.5f, textLevel.DOLocalMoveY(textLevelDefault.d_position.y, parentSpeed/4).SetEase(elasticEase))
      .Insert(0.5f, textLevelAlpha.DOFade(1,parentSpeed/7).SetEase(alphaEase))
      ;
    }

    /// <summary>
    /// Staggered at absolute times not scaled by parentSpeed: back and shadow at 0, top at 0.6,
    /// text at 0.7, down at 0.8.
    /// </summary>
    private void StatusAnim(){
      var backAlpha = back.GetComponent<CanvasGroup>();
      var topAlpha = top.GetComponent<CanvasGroup>();
      var downAlpha = down.GetComponent<CanvasGroup>();
      var shadowAlpha = shadow.GetComponent<CanvasGroup>();
      var textWaveAlpha = textWave.GetComponent<CanvasGroup>();

      // Also kept in statusSequence so ResetAnim can still kill it after LevelAnim overwrites
      // startSequence.
      startSequence = statusSequence = DOTween.Sequence()
      .Append(back.DOScaleX(backDefault.d_scale.x,parentSpeed/4).SetEase(elasticEase))
      .Insert(0, backAlpha.DOFade(1,parentSpeed/7).SetEase(alphaEase))
      .Insert(0, shadow.DOScaleX(shadowDefault.d_scale.x,parentSpeed/4).SetEase(elasticEase))
      .Insert(0, shadowAlpha.DOFade(1,parentSpeed/7).SetEase(alphaEase))
      .Insert(0.7f, textWave.DOLocalMoveY(textWaveDefault.d_position.y, parentSpeed/4).SetEase(elasticEase))
      .Insert(0.7f, textWaveAlpha.DOFade(1,parentSpeed/7).SetEase(alphaEase))

      .Insert(0.6f, top.DOScale(topDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
      .Insert(0.6f, top.DOLocalRotate(topDefault.d_rotation.eulerAngles, parentSpeed/5).SetEase(elasticEase))
      .Insert(0.6f, topAlpha.DOFade(1,parentSpeed/9).SetEase(alphaEase))
      .Insert(0.8f, down.DOScale(downDefault.d_scale,parentSpeed/4).SetEase(elasticEase))
      .Insert(0.8f, down.DOLocalRotate(downDefault.d_rotation.eulerAngles, parentSpeed/5).SetEase(elasticEase))
      .Insert(0.8f, downAlpha.DOFade(1,parentSpeed/9).SetEase(alphaEase))
      ;
    }

  }
}
