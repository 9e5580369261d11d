/*
 * Plots a planet's sampled history of one resource as dots joined by rotated segments. It also
 * fills localized labels with that resource's production, producer, storage and consumption
 * figures. SetData picks the planet, resource and sample list and moves the panel. From then on,
 * Update trims the samples to the configured window ending at the current time and redraws every
 * frame. Each sample is a (time, value) tuple, with time on the x axis and value on the y axis,
 * and dot and segment objects are pooled for reuse across frames.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Object = UnityEngine.Object;

namespace Ixmezo.Ui
{
    public class GraphUiLayout : MonoBehaviour
    {
        /// <summary>
        /// Padding in panel units kept clear on every side of the plot. It is subtracted twice from
        /// each panel dimension and added to every position.
        /// </summary>
        [SerializeField] private float _graphSafeZone = 5f;
        [SerializeField] private TMP_Text _maxValueText;
        [SerializeField] private LocalizeStringEvent _graphTitle;
        [SerializeField] private RectTransform _resourceGraphPanel;
        [SerializeField] private RectTransform _resourceGraphDotElementPrototype;
        [SerializeField] private RectTransform _resourceGraphDotConnectionElementPrototype;
        [SerializeField] private LocalizeStringEvent _producerCountText;
        [SerializeField] private LocalizeStringEvent _productionValueText;
        [SerializeField] private LocalizeStringEvent _pendingResourcesValueText;
        [SerializeField] private LocalizeStringEvent _consumptionRateValueText;

        /// <summary>
        /// Pooled dots. Index i here pairs with index i in _resourceGraphDotConnections, and both
        /// lists only ever grow.
        /// </summary>
        private readonly List<RectTransform> _resourceGraphDots = new List<RectTransform>();
        /// <summary>
        /// Connection i joins dot i to dot i+1, so the connection at the last used index is kept
        /// hidden.
        /// </summary>
        private readonly List<RectTransform> _resourceGraphDotConnections = new List<RectTransform>();

        private float _dotWidthSpaceSize;
        private float _dotHeightSpaceSize;
        /// <summary>
        /// Null until SetData runs, which keeps Update from drawing before a planet and resource
        /// are chosen.
        /// </summary>
        private List<Tuple<int, int>> _sampledValues;
        private Planet _selectedPlanet;
        private ResourceType _resourceType;

        /// <summary>
        /// These handles are looked up once in Start and written every frame in DrawGraph, so the
        /// localized labels refresh without being rebuilt.
        /// </summary>
        private IntVariable _producerCountLocalisationVariable;
        private IntVariable _shutdownProducerCountLocalisationVariable;
        private FloatVariable _productionValueLocalisationVariable;
        private FloatVariable _consumptionRateValueLocalisationVariable;
        private IntVariable _storedResourceCountLocalisationVariable;
        private IntVariable _transportedResourceCountLocalisationVariable;
        private StringVariable _storedResourceColorLocalisationVariable;
        private StringVariable _productionColorLocalisationVariable;
        private StringVariable _shutdownProducerCountColorLocalisationVariable;
        private StringVariable _producerCountColorLocalisationVariable;

        private void Start()
        {
            Rect panelRect = _resourceGraphPanel.rect;

            // The prototypes stay inactive; only their clones are ever shown.
            _resourceGraphDotElementPrototype.gameObject.SetActive(false);
            _resourceGraphDotConnectionElementPrototype.gameObject.SetActive(false);

            // DrawGraph recomputes this from the panel height and the top value before drawing.
            _dotHeightSpaceSize = panelRect.height / 10;

            // Each lookup uses a variable name and type defined on the localized string. The as
            // cast gives null if the stored variable has another type.
            _producerCountLocalisationVariable =
                _producerCountText.StringReference["_producerCount"] as IntVariable;
            _shutdownProducerCountLocalisationVariable =
                _producerCountText.StringReference["_shutdownProducerCount"] as IntVariable;
            _productionValueLocalisationVariable =
                _productionValueText.StringReference["_productionValue"] as FloatVariable;
            _consumptionRateValueLocalisationVariable =
                _consumptionRateValueText.StringReference["_consumptionValue"] as FloatVariable;
            _storedResourceCountLocalisationVariable =
                _pendingResourcesValueText.StringReference["_storedResourceCount"] as IntVariable;
            _transportedResourceCountLocalisationVariable =
                _pendingResourcesValueText.StringReference["_transportedResourceCount"] as IntVariable;
            _storedResourceColorLocalisationVariable =
                _pendingResourcesValueText.StringReference["_storedResourceColor"] as StringVariable;
            _productionColorLocalisationVariable =
                _productionValueText.StringReference["_productionColor"] as StringVariable;
            _shutdownProducerCountColorLocalisationVariable =
                _producerCountText.StringReference["_shutdownProducerCountColor"] as StringVariable;
            _producerCountColorLocalisationVariable =
                _producerCountText.StringReference["_producerCountColor"] as StringVariable;
        }

        private void Update()
        {
            if (_sampledValues != null)
            {
                // Keeps only the samples that fall inside the configured history range ending at
                // Time.time.
                List<Tuple<int, int>> resourcesHistoryInRange = ResourceUtilities.GetResourcesHistoryInRange(_sampledValues,
                    Config.PLANET_HISTORY_GRAPH_RANGE, Time.time);

                DrawGraph(resourcesHistoryInRange);
            }
        }

        private void DrawGraph(List<Tuple<int, int>> samples)
        {
            // The largest sample value sets the vertical scale. Starting at 0 lets an all-zero
            // window fall back to the configured minimum top value.
            int maxSampleValue = 0;

            foreach (Tuple<int, int> sample in samples)
            {
                if (maxSampleValue < sample.Item2)
                {
                    maxSampleValue = sample.Item2;
                }
            }

            // With one sample, or all samples at the same time, the difference is zero, so the
            // range is floored at 1 to keep the width per unit finite.
            int horizontalRange = Mathf.Max(samples[^1].Item1 - samples[0].Item1, 1);
            Rect panelRect = _resourceGraphPanel.rect;
            // The floor keeps small values from stretching to the full panel height.
            int topValue = Mathf.Max(maxSampleValue, Config.PLANET_GRAPH_MIN_TOP_VALUE);

            // Example: a 210 wide panel with a safe zone of 5 and samples spanning 20 time units
            // gives (210 - 10) / 20 = 10 units of width per time unit.
            _dotWidthSpaceSize = (panelRect.width - _graphSafeZone * 2) / horizontalRange;
            // Example: a 110 high panel with a safe zone of 5 and a top value of 50 gives (110 -
            // 10) / 50 = 2 units per value, so a value of 25 sits at 25 * 2 + 5 = 55.
            _dotHeightSpaceSize = (_resourceGraphPanel.rect.height - _graphSafeZone * 2) / topValue;

            // The label shows the scaled top value, which may be the minimum rather than the raw
            // maximum sample.
            _maxValueText.SetText($"{topValue}");

            int index = 0;
            for (; index < samples.Count; index++)
            {
                Tuple<int, int> sample = samples[index];
                // The pool grows one dot and one connection together, keeping both lists the same
                // length.
                if (index >= _resourceGraphDots.Count)
                {
                    RectTransform element = Instantiate(_resourceGraphDotElementPrototype, _resourceGraphPanel);
                    RectTransform dotConnectionElement =
                        Instantiate(_resourceGraphDotConnectionElementPrototype, _resourceGraphPanel);

                    _resourceGraphDots.Add(element);
                    _resourceGraphDotConnections.Add(dotConnectionElement);
                }

                int sampleValue = sample.Item2;
                // Times are made relative to the first sample so the oldest point sits at the left
                // safe-zone edge. With the widths above, a sample 10 units after the first lands
                // at x = 10 * 10 + 5 = 105.
                int sampleTime = sample.Item1 - samples[0].Item1;
                Vector2 dotPosition = new Vector2(sampleTime * _dotWidthSpaceSize + _graphSafeZone,
                    sampleValue * _dotHeightSpaceSize + _graphSafeZone);
                _resourceGraphDots[index].anchoredPosition = dotPosition;
                _resourceGraphDots[index].gameObject.SetActive(true);

                //display connection between dots
                if (index + 1 < samples.Count)
                {
                    int nextSampleValue = samples[index + 1].Item2;
                    int nextSampleTime = samples[index + 1].Item1 - samples[0].Item1;
                    // The segment is centred halfway between the two dots, in both time and value.
                    float averageValue = (sampleValue + nextSampleValue) / 2f;
                    float averageTime = (sampleTime + nextSampleTime) / 2f;
                    Vector2 connectionPosition = new Vector2(averageTime * _dotWidthSpaceSize + _graphSafeZone,
                        averageValue * _dotHeightSpaceSize + _graphSafeZone);
                    _resourceGraphDotConnections[index].anchoredPosition = connectionPosition;

                    //auto rotate for display two dots

                    Vector2 pointDiff = new Vector2(nextSampleTime, nextSampleValue) - new Vector2(sampleTime, sampleValue);
                    // The rotation runs from the positive x axis to the vector between the two
                    // dots in panel units. This points the segment's length axis from dot i to dot
                    // i+1 whatever the slope.
                    Vector3 firstPointPosition = new Vector3(_dotWidthSpaceSize, 0, 0);
                    Vector3 nextPointPosition = new Vector3(pointDiff.x * _dotWidthSpaceSize, pointDiff.y * _dotHeightSpaceSize, 0);
                    _resourceGraphDotConnections[index].localRotation = Quaternion.FromToRotation(firstPointPosition, nextPointPosition);
                    // The centre-to-dot distance is half the gap between the dots, so doubling it
                    // makes the segment span the full gap while keeping its thickness.
                    Vector2 distance = _resourceGraphDotConnections[index].anchoredPosition - _resourceGraphDots[index].anchoredPosition;
                    Vector2 delta = _resourceGraphDotConnections[index].sizeDelta;
                    _resourceGraphDotConnections[index].sizeDelta = new Vector2(distance.magnitude * 2, delta.y);

                    _resourceGraphDotConnections[index].gameObject.SetActive(true);
                }
                else //hide connections if there no need to display (last sample)
                {
                    // The last sample has no next dot, so its connection is hidden.
                    _resourceGraphDotConnections[index].gameObject.SetActive(false);
                }
            }

            //hide other graph dots connection
            for (; index < _resourceGraphDots.Count; index++)
            {
                // Surplus pooled dots and segments are hidden rather than destroyed, so later
                // frames can reuse them.
                _resourceGraphDots[index].gameObject.SetActive(false);
                _resourceGraphDotConnections[index].gameObject.SetActive(false);
            }

            // The figures below are read from the selected planet every frame and pushed into the
            // localized label variables.
            float generatedProduction = _selectedPlanet.GetProductionEachDay(_resourceType);
            int transportedStoredResource = _selectedPlanet.GetCitizenManager().GetTransportedResourceCount(_resourceType);
            _productionValueLocalisationVariable.Value = generatedProduction;
            _transportedResourceCountLocalisationVariable.Value = transportedStoredResource;
            
            int producerCount = _selectedPlanet.GetProducerCount(_resourceType);
            _producerCountLocalisationVariable.Value = producerCount;
            // Having no producer for this resource marks the count with the negative color.
            if (producerCount < 1)
            {
                _producerCountColorLocalisationVariable.Value = Config.NEGATIVE_COLOR;
            }
            else
            {
                _producerCountColorLocalisationVariable.Value = "black";
            }

            int shutdownProducerCount = _selectedPlanet.GetShutdownProducerCount(_resourceType);
            _shutdownProducerCountLocalisationVariable.Value = shutdownProducerCount;
            // Any shut-down producer for this resource marks that count with the negative color.
            if (shutdownProducerCount > 0)
            {
                _shutdownProducerCountColorLocalisationVariable.Value = Config.NEGATIVE_COLOR;
            }
            else
            {
                _shutdownProducerCountColorLocalisationVariable.Value = "black";
            }
            

            int storedResource = _selectedPlanet.GetProductionWaitingForTransport(_resourceType);
            _storedResourceCountLocalisationVariable.Value = storedResource;
            // Resources waiting for transport are flagged only while the planet still has storage
            // available for this resource.
            if (storedResource > 0 && _selectedPlanet.GetAvailableStorage(_resourceType) > 0)
            {
                _storedResourceColorLocalisationVariable.Value = Config.NEGATIVE_COLOR;
            }
            else
            {
                _storedResourceColorLocalisationVariable.Value = "black";
            }

            float consumptionRate = _selectedPlanet.GetPopulationManager().GetCurrentConsumptionEachDay(_resourceType);
            // A negative consumption rate hides the consumption label, and the check below then
            // never flags production.
            _consumptionRateValueText.gameObject.SetActive(consumptionRate >= 0);
            _consumptionRateValueLocalisationVariable.Value = consumptionRate;
            // Production takes the negative color only when a shown consumption rate exceeds
            // production per day.
            if (consumptionRate >= 0 && consumptionRate > generatedProduction)
            {
                _productionColorLocalisationVariable.Value = Config.NEGATIVE_COLOR;
            }
            else
            {
                _productionColorLocalisationVariable.Value = "black";
            }
        }

        public void SetData(Vector3 graphPosition, Planet selectedPlanet, ResourceType resourceType)
        {
            List<Tuple<int, int>> sampledValues = selectedPlanet.GetResourceSampledHistory(resourceType);

            transform.position = graphPosition;
            _selectedPlanet = selectedPlanet;
            _resourceType = resourceType;
            // Only the table entry changes, so the title reads the resource's key from the
            // string's existing table.
            _graphTitle.StringReference.TableEntryReference = LocalisationManager.GetResourceLocalisationKey(resourceType);
            // Assigned last; once it is non-null, Update starts redrawing from this list every
            // frame.
            _sampledValues = sampledValues;
        }
    }
}
