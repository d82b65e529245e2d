/*
 * Animates a bar by widening or narrowing a fill image against an empty image. Fill and Drain
 * queue pending fractions and update the percent text at once. Update then moves the fill's right
 * edge by at most mChangeRate of the empty image's width per frame until the queue is used up.
 * SetCurrentFill turns an absolute target into one Fill or Drain of the difference, and a pending
 * value of -1 means nothing is queued.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarBehaviour : MonoBehaviour {

	public GameObject mFullImage;
	public GameObject mEmptyImage;
	public GameObject mProgressText;
    
	public float mChangeRate = 0.01f;
	public bool mSetAsFirstSibling = true;
	public bool m_AllowColorChange = true;

	private float mCurrentFill;
	private RectTransform fillTransform;
	private RectTransform emptyTransform;
	private RectTransform barTransform;
	private Image fillImage;
	private float currentFillTarget;
	public float CurrentFillTarget {
		get { return this.currentFillTarget; }
	}

	private float mBorderFlashTimer = -1f;
	private float mPercentFilled = -1f;
	private float mPercentDrained = -1f;
	/// <summary>
	/// Never changed in the shown code, so amounts are fractions of 1.
	/// </summary>
	private float mMaximumFill = 1f;

	public void SetCurrentFill(float amount) {
		currentFillTarget = amount;
		if (mCurrentFill < amount) {
			Fill(amount - mCurrentFill);
		} else if (mCurrentFill > amount) {
			Drain(mCurrentFill - amount);
		}
	}

	/// <summary>
	/// The amount is capped at the room left, then cancels against a queued drain. Example: 0.3
	/// drain pending, then Fill(0.1): mPercentFilled becomes -0.2, leaving 0.2 of drain queued and
	/// no fill. The text pads to two digits, so 0.05 shows as 05%.
	/// </summary>
	public void Fill(float amount) {
		amount = Mathf.Min (mMaximumFill - mCurrentFill, amount);
		mPercentFilled = Mathf.Max(amount / mMaximumFill, (mPercentFilled + amount)/mMaximumFill);
		if (mPercentDrained > 0) {
			mPercentFilled -= mPercentDrained;
			mPercentDrained = mPercentFilled < 0 ? -mPercentFilled : -1;
		}
		mCurrentFill += amount;

		if (this.mProgressText != null) {
			Text text = this.mProgressText.GetComponent<Text> ();
			text.text = string.Format("{0:00}%",(mCurrentFill/mMaximumFill) * 100f);
		}
	}

	public void Drain(float amount) {
		amount = Mathf.Min (mCurrentFill, amount);
		mPercentDrained = Mathf.Max(amount / mMaximumFill, (mPercentDrained + amount)/mMaximumFill);
		if (mPercentFilled > 0)	 {
			mPercentDrained -= mPercentFilled;
			mPercentFilled = mPercentDrained < 0 ? -mPercentDrained : -1;
		}

		mCurrentFill -= amount;

		if (this.mProgressText != null) {
			Text text = this.mProgressText.GetComponent<Text> ();
			text.text = string.Format("{0:00}%",(mCurrentFill/mMaximumFill) * 100f);
		}
	}

	// Use this for initialization
	void Start () {
		if (mSetAsFirstSibling) {
			RectTransform barTransform = gameObject.GetComponent<RectTransform> ();
			if (barTransform != null) {
				barTransform.SetAsFirstSibling ();
			}
		}
	}

	/// <summary>
	/// Derives the fill's right offset from the empty image's left offset and width, giving the
	/// zero-fill start that Update widens.
	/// </summary>
	void Awake() {
		mCurrentFill = 0;
		this.fillTransform = this.mFullImage.GetComponent<RectTransform> ();
		this.emptyTransform = this.mEmptyImage.GetComponent<RectTransform> ();
		this.fillTransform.offsetMax = new Vector2 (-emptyTransform.offsetMin.x - emptyTransform.rect.width, fillTransform.offsetMax.y);
	}

	// Update is called once per frame
	void Update () {
		if (this.barTransform == null) {
			this.barTransform = GetComponent<RectTransform> ();
		}

		if (this.fillTransform == null) {
			this.fillTransform = this.mFullImage.GetComponent<RectTransform> ();
		}

		if (this.fillImage == null) {
			this.fillImage = this.mFullImage.GetComponent<Image> ();
		}

		if (this.emptyTransform == null) {
			this.emptyTransform = this.mEmptyImage.GetComponent<RectTransform> ();
		}

		// Only one direction moves per frame. The last step uses just the remainder and resets the
		// pending value to -1, and growth is clamped at the empty image's right edge.
		if (mPercentFilled > 0) {
			float fillAmount = mChangeRate;
			if (mPercentFilled < fillAmount) {
				fillAmount = mPercentFilled;
				mPercentFilled = -1;
			} else {
				mPercentFilled -= fillAmount;
			}
			//Animations
			this.fillTransform.offsetMax += new Vector2 (fillAmount * emptyTransform.rect.width, 0);
			if (this.fillTransform.offsetMax.x > emptyTransform.offsetMax.x) {
				this.fillTransform.offsetMax = new Vector2 (emptyTransform.offsetMax.x, fillTransform.offsetMax.y);
			}
		} else if (mPercentDrained > 0) {
			float drainAmount = mChangeRate;
			if (mPercentDrained < drainAmount) {
				drainAmount = mPercentDrained;
				mPercentDrained = -1;
			} else {
				mPercentDrained -= drainAmount;
			}
			// While draining, the color goes from red at empty to green at full.
			if( m_AllowColorChange )
				this.fillImage.color = Color.Lerp (Color.red, Color.green, mCurrentFill / mMaximumFill);
			this.fillTransform.offsetMax -= new Vector2 (drainAmount * emptyTransform.rect.width, 0);
		}
	}
}
