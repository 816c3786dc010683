/*
 * Draws a horizontal bar whose child objects are its segments. Awake reads the bar's width, sets a
 * minimum segment width of five percent, and maps the children to segment indices. SetGraphData
 * stores a value in each of the first segments and hides the rest. Each stored value updates the
 * segment's label and reruns RedrawGraph, which orders segments by value, sets their sibling order
 * and sizes them so each width adds onto the ones before it. The segments therefore overlap as
 * nested bars rather than sitting side by side.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MultisegmentBarView : MonoBehaviour
{
    /// <summary>
    /// Keys run from 0 to one less than the child count, filled in Awake. The dictionary stays null
    /// until Awake runs.
    /// </summary>
    private Dictionary<int, BarSegment> BarSegments;

    /// <summary>
    /// Being a struct, a segment cannot be changed in place through the dictionary; SetSegmentValue
    /// stores a new instance instead.
    /// </summary>
    private struct BarSegment
    {
        public Transform transform;
        public float value;

        public BarSegment(Transform myTransform, float myValue)
        {
            transform = myTransform;
            value = myValue;
        }
    };

    /// <summary>
    /// When set, values are divided by the given maximum, the bar's maximum becomes 1 and labels
    /// show percentages.
    /// </summary>
    [SerializeField] private bool ShowAsPercentage;

    private float TotalBarWidth;
    /// <summary>
    /// Five percent of the bar width, so a 200-wide bar gives each visible segment at least 10.
    /// </summary>
    private float MinimumSegmentWidth;
    /// <summary>
    /// This starting value is replaced in Awake and again on each SetGraphData call.
    /// </summary>
    private float MaxBarValue = 100;

    public void SetGraphData(float maxGraphValue, List<float> graphSegmentValues)
    {
        if (BarSegments == null) // this can happen if people set values before awake() is called
        {
            return;
        }

        // Asserts that there are no more values than segments.
        new Assert(graphSegmentValues.Count).IsLessThanOrEqualTo(BarSegments.Count);

        {
            float sum = 0;
			string sumLog = string.Empty;
            foreach (float value in graphSegmentValues)
            {
				sum += value;
				sumLog = string.Format("{0}, {1}", sumLog, value);
            }
        }

        if (ShowAsPercentage)
        {
            MaxBarValue = 1;
        }
        else
        {
            MaxBarValue = maxGraphValue;
        }

        for (int ii = 0; ii < BarSegments.Count; ++ii)
        {
            if (ii < graphSegmentValues.Count)
            {
                float value = graphSegmentValues[ii];
                if (ShowAsPercentage)
                {
                    
                    // A zero maximum sets the value to 0 rather than dividing by it. Otherwise,
                    // for example, 30 against a maximum of 120 becomes 0.25.
                    if (Math.Abs(maxGraphValue) < Single.Epsilon)
                    {
                        value = 0;
                    }
                    else
                    {
                        value = graphSegmentValues[ii] / maxGraphValue;
                    }
                }

                BarSegments[ii].transform.gameObject.SetActive(true);
                // Each stored value redraws the whole graph, so n values cause n redraws in one
                // call.
                SetSegmentValue(ii, value);
            }
            else
            {
                BarSegments[ii].transform.gameObject.SetActive(false);
                // The visible segments are laid out again without the hidden one.
                RedrawGraph();
            }
        }
    }

    //Sets the widths to be the proper graph width
    void Awake()
    {
        // The width is read once from the RectTransform here, and all later width calculations use
        // this figure.
        TotalBarWidth = GetComponent<RectTransform>().sizeDelta.x;
        MinimumSegmentWidth = TotalBarWidth * 0.05f;

        InitializeBarSegments();
    }

    void Start()
    {
    }

    private void RedrawGraph()
    {
        // Sibling order is set first, then widths are applied to the sorted segments.
        SortBarSegmentTransforms();
        ResizeBarSegments();
    }

    private void SetSegmentValue(int segmentId, float value)
    {
        new Assert(segmentId).IsLessThan(BarSegments.Count);
        // Keeps the same transform and swaps in the new value.
        BarSegments[segmentId] = new BarSegment(BarSegments[segmentId].transform, value);

        UpdateBarSegmentTextLabel(BarSegments[segmentId]);

        float sum = 0;
        foreach (KeyValuePair<int, BarSegment> segment in BarSegments)
        {
            sum += segment.Value.value;
        }
        RedrawGraph();
    }

    private void ResizeBarSegments()
    {
        float cumulativeWidth = 0;
        List<BarSegment> sortedSegments = GetSortedSegmentList();
        for (int ii = 0; ii < sortedSegments.Count; ++ii)
        {
            // A hidden segment keeps its last value but adds no width.
            if (sortedSegments[ii].transform.gameObject.activeSelf)
            {
                cumulativeWidth = SetBarSegmentWidth(sortedSegments[ii], cumulativeWidth);
            }
        }
    }

    private float SetBarSegmentWidth(BarSegment segment, float cumulativeWidth)
    {
        // Widths add up through the sorted list and are capped at the full bar. For example, with
        // a width of 200 and max 10, a value of 5 gives 100, plus any earlier width. A zero maximum
        // gives the minimum width, as it would divide by zero.
        float sectionWidth = Math.Abs(MaxBarValue) < Single.Epsilon ? 0 : segment.value / MaxBarValue * TotalBarWidth;

        // The minimum is applied before the earlier width is added, so each visible segment
        // reaches at least that far past the one before it. For example, on a 200-wide bar a value
        // of 0 still gets 10.
        if (sectionWidth < MinimumSegmentWidth)
        {
            sectionWidth = MinimumSegmentWidth;
        }
        sectionWidth += cumulativeWidth;

        if (sectionWidth > TotalBarWidth)
        {
            sectionWidth = TotalBarWidth;
        }

        RectTransform rectTransform = segment.transform.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(sectionWidth, rectTransform.sizeDelta.y);

        return sectionWidth;
    }

    private List<BarSegment> GetSortedSegmentList()
    {
        List<BarSegment> sortedSegments = new List<BarSegment>();

        // Segment 0 always comes first whatever its value, so at least one child segment is
        // needed.
        sortedSegments.Add(BarSegments[0]);

        // A SortedList keeps keys in ascending order, so walking it backwards below gives the
        // remaining segments in descending value.
        SortedList sortedSegmentValues = new SortedList();

        for (int ii = 1; ii < BarSegments.Count; ++ii)
        {
            float segmentValueAdjusted = BarSegments[ii].value;
            while (sortedSegmentValues.ContainsKey(segmentValueAdjusted))
            { // There cannot be duplicates in sorted lists, so offset duplicates.
                // Equal values get bumped to the next larger float each time, only to make the key
                // unique without passing a larger value. The segment stored keeps its real value.
                segmentValueAdjusted = MathF.BitIncrement(segmentValueAdjusted);
            }
            sortedSegmentValues.Add(segmentValueAdjusted, BarSegments[ii]);
        }
        for (int ii = sortedSegmentValues.Count - 1; ii >= 0; --ii)
        {
            BarSegment segmentInQuestion = (BarSegment)sortedSegmentValues.GetByIndex(ii);
            sortedSegments.Add(segmentInQuestion);
        }

        return sortedSegments;
    }

    private void UpdateBarSegmentTextLabel(BarSegment barSegment)
    {
        // A segment with no Text child gets no label update.
        Text segmentText = barSegment.transform.GetComponentInChildren<Text>();
        if (segmentText == null)
        {
            return;
        }

        if (ShowAsPercentage == true)
        {
            // Uses the stored fraction against a maximum of 1, so 0.25 shows as 25 percent.
            float percentageToNext = barSegment.value / MaxBarValue;
            segmentText.text = string.Format("{0:P0}", percentageToNext);
        }
        else
        {
            // A HumanReadableNumbers component, if present, formats the value; otherwise the value
            // is shown as a whole number.
            HumanReadableNumbers readableNumbers = barSegment.transform.GetComponentInChildren<HumanReadableNumbers>();
            if (readableNumbers)
            {
                readableNumbers.SetValue(barSegment.value);
            }
            else
            {
                segmentText.text = string.Format("{0:F0}", barSegment.value);
            }
        }
    }

    private void SortBarSegmentTransforms()
    {
        List<BarSegment> sortedList = GetSortedSegmentList();
        // Reversing puts segment 0 last among siblings. Unity UI draws later siblings over earlier
        // ones, so the widest cumulative bar sits at the back and segment 0 in front.
        sortedList.Reverse();

        for (int ii = 0; ii < sortedList.Count; ++ii)
        {
            sortedList[ii].transform.SetSiblingIndex(ii);
        }

    }

    private void InitializeBarSegments()
    {
        BarSegments = new Dictionary<int, BarSegment>();

        // Configure bar segments from children of this object
        MaxBarValue = 0;
        // Children are read from last to first, so the last child becomes segment 0. With three
        // children, child 2 maps to index 0, child 1 to 1 and child 0 to 2.
        for (int ii = transform.childCount - 1; ii >= 0; --ii)
        {
            Transform childTransform = transform.GetChild(ii);
            float initialValue = 0;

            int segmentIndex = transform.childCount - 1 - ii;
            BarSegments.Add(segmentIndex, new BarSegment(childTransform, initialValue));
            // Adds 10 per child, so three children give a maximum of 30 until SetGraphData
            // replaces it.
            MaxBarValue += (initialValue + 10);
        }
    }
}
