/*
 * Builds candle and indicator series from one selection's pips and drives the plotters of a chart
 * window. A one-shot timer, re-armed after each run, calls RefreshChartCallback. While the market
 * is OPEN, that callback turns pips newer than the last one processed into fixed-interval candles,
 * volume bars, moving averages, an EMA, Bollinger bands, RSI and stochastic %K/%D, held in lists
 * that persist between runs. Changing the interval or the selection clears those lists, so the
 * next run rebuilds from the first pip. Each run republishes the lists through property setters
 * that attach axis mappings and raise PropertyChanged. It then uses the captured dispatcher to fit
 * the viewports of four plotters and sync the horizontal lines for the price and the unmatched
 * bets, until Closing stops the timer.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

using System.Windows.Threading;

using OBRETIX.Core;
using OBRETIX.Core.TO;
using OBRETIX.Core.TO.Chart;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Holds per-window chart state: the settings properties are read by the timer callback on
    /// every run, and the series fields are filled by it.
    /// </summary>
    public class ChartWindowModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on whichever thread calls it; the series setters call it from the
        /// timer's thread-pool callback, before any dispatcher hop.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Captures the dispatcher of the constructing thread, which later runs every viewport and
        /// line change, so creating the model on the window's thread is what lets those changes
        /// reach its controls. Defaults are 15-wide candles and volume bars, candle drawing, a zoom
        /// margin of 5, auto fit and a 10-second interval.
        /// </summary>
        public ChartWindowModel(ChartWindow chartWindow, OBRETIX.Core.TO.Market market, OBRETIX.Core.TO.Selection selection, Factory wtFactory)
        {
            this.wtFactory = wtFactory;

            this.chartWindow = chartWindow;

            currentDispatcher = Dispatcher.CurrentDispatcher;

            this.market = market;
            this.selection = selection;

            candelstickWidth = 15;
            volumeWidth = 15;

            chartType = "C";
            chartZoom = 5;
            chartFit = "A";
            chartInterval = "10";

            // Zero differs from any non-zero parsed interval, so the first run creates all series
            // lists before using them.
            currentSeconds = 0;

            // Assigned to the fields, not through the setters, so these empty sources carry no
            // mappings and raise no change; a run replaces each through its setter, and a series
            // whose switch stays off keeps its empty source.
            prices = new EnumerableDataSource<Candlestick>(new object[] { });
            mavg10DS = new EnumerableDataSource<Volume>(new object[] { });
            mavg25DS = new EnumerableDataSource<Volume>(new object[] { });
            mavg50DS = new EnumerableDataSource<Volume>(new object[] { });
            maxBollinger = new EnumerableDataSource<Volume>(new object[] { });
            minBollinger = new EnumerableDataSource<Volume>(new object[] { });
            volumes = new EnumerableDataSource<Volume>(new object[] { });
            rsiData = new EnumerableDataSource<Volume>(new object[] { });
            emaData = new EnumerableDataSource<Volume>(new object[] { });
            stochasticK = new EnumerableDataSource<Volume>(new object[] { });
            stochasticD = new EnumerableDataSource<Volume>(new object[] { });

            // Indicator switches read on each run: volume and the two longer moving averages start
            // on, the others off.
            hasVolume = true;
            movingAverage = true;
            bollingerBands = false;
            hasRSI = false;
            hasMACD = false;
            hasEMA = false;

            // Armed once the field holds it, to fire once straight away; the callback re-arms it,
            // so the period stays infinite.
            this.refreshChartTimer = new Timer(new TimerCallback(RefreshChartCallback), null, Timeout.Infinite, Timeout.Infinite);
            this.refreshChartTimer.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// Window whose candlestickPlotter, indicatorPlotter, rsiPlotter and volumesPlotter the
        /// refresh reads and updates.
        /// </summary>
        private ChartWindow chartWindow;
        /// <summary>
        /// Dispatcher of the constructing thread; every control change is sent through it.
        /// </summary>
        private Dispatcher currentDispatcher;
        /// <summary>
        /// One-shot timer: each run disarms it on entry and re-arms it only after finishing, so
        /// runs never overlap.
        /// </summary>
        private Timer refreshChartTimer;

        private OBRETIX.Core.TO.Market market;
        private OBRETIX.Core.TO.Selection selection;

        private OBRETIX.Core.Factory wtFactory;

        public OBRETIX.Core.TO.Market Market
        {
            get { return market; }
        }

        /// <summary>
        /// Setting a different selection zeroes currentSeconds, so it no longer matches the
        /// interval and the next run discards every series and rebuilds from the new selection's
        /// pips; setting the same instance does nothing.
        /// </summary>
        public OBRETIX.Core.TO.Selection Selection
        {
            get { return selection; }
            set
            {
                if (selection != value)
                {
                    selection = value;
                    currentSeconds = 0;

                    OnPropertyChanged("Selection");
                }
            }
        }

        /// <summary>
        /// Read by the Prices mapping each time that mapping is evaluated, so a new width applies
        /// without building a new data source.
        /// </summary>
        private double candelstickWidth;
        private double volumeWidth;

        /// <summary>
        /// "C" draws candlesticks and any other value the bar chart, through the Prices mapping.
        /// </summary>
        private string chartType;
        /// <summary>
        /// Margin added below the lowest low and above the highest high when the candle viewport is
        /// fitted.
        /// </summary>
        private int chartZoom;
        /// <summary>
        /// "A" makes each run fit all four viewports; other values leave them as the user set them.
        /// </summary>
        private string chartFit;
        /// <summary>
        /// Candle length in seconds, kept as text and parsed on every run.
        /// </summary>
        private string chartInterval;

        /// <summary>
        /// Interval the current series were built with; a mismatch with the parsed interval
        /// triggers a full reset.
        /// </summary>
        private int currentSeconds;

        /// <summary>
        /// Series state kept across runs: one entry per candle in candlesticks and vol, with
        /// indicator outputs stamped with the start ticks of the candle that produced them.
        /// </summary>
        private List<OBRETIX.Core.TO.Chart.Candlestick> candlesticks;
        private List<OBRETIX.Core.TO.Volume> vol;

        private List<OBRETIX.Core.TO.Volume> back;
        private List<OBRETIX.Core.TO.Volume> lay;

        private List<OBRETIX.Core.TO.Volume> mavg1;
        private List<OBRETIX.Core.TO.Volume> mavg5;
        private List<OBRETIX.Core.TO.Volume> mavg10;

        /// <summary>
        /// Sliding windows of 1, 5 and 10 candle opening values; once full, each adds its average
        /// and drops its oldest entry.
        /// </summary>
        private List<double> mavg1Buffer;
        private List<double> mavg5Buffer;
        private List<double> mavg10Buffer;

        private List<OBRETIX.Core.TO.Volume> minBol;
        private List<OBRETIX.Core.TO.Volume> maxBol;

        /// <summary>
        /// Two 20-value windows with identical contents, one per band.
        /// </summary>
        private List<double> minBolBuffer;
        private List<double> maxBolBuffer;

        /// <summary>
        /// Per-candle gains and losses between consecutive opening values, trimmed to the last 14.
        /// </summary>
        private List<double> rsiUp;
        private List<double> rsiDown;

        /// <summary>
        /// Every smoothed average is kept so the next one can build on the last.
        /// </summary>
        private List<double> rsiUpAvg;
        private List<double> rsiDownAvg;

        private List<OBRETIX.Core.TO.Volume> rsi;
        private List<OBRETIX.Core.TO.Volume> ema;
        private List<OBRETIX.Core.TO.Volume> stoK;
        private List<OBRETIX.Core.TO.Volume> stoD;

        /// <summary>
        /// Last three %K values, averaged into %D.
        /// </summary>
        private List<double> stoDVals;

        /// <summary>
        /// Bound series; a run replaces each with a new source instead of changing it.
        /// </summary>
        private EnumerableDataSource<Candlestick> prices;
        private EnumerableDataSource<Volume> mavg10DS;
        private EnumerableDataSource<Volume> mavg25DS;
        private EnumerableDataSource<Volume> mavg50DS;
        private EnumerableDataSource<Volume> maxBollinger;
        private EnumerableDataSource<Volume> minBollinger;
        private EnumerableDataSource<Volume> volumes;
        private EnumerableDataSource<Volume> rsiData;
        private EnumerableDataSource<Volume> emaData;
        private EnumerableDataSource<Volume> stochasticK;
        private EnumerableDataSource<Volume> stochasticD;

        /// <summary>
        /// X is the candle's Ticks and Y its Close; the extra mappings give CandleStickPointMarker
        /// the open, high, low, width and drawing mode of each candle, with width and mode read
        /// from fields when the mapping is evaluated rather than at assignment.
        /// </summary>
        public EnumerableDataSource<Candlestick> Prices
        {
            get { return prices; }
            set
            {
                value.SetXMapping((x) => x.Ticks);
                value.SetYMapping((y) => y.Close);

                value.AddMapping(CandleStickPointMarker.OpenProperty, (k) => k.Open);
                value.AddMapping(CandleStickPointMarker.HighProperty, (k) => k.High);
                value.AddMapping(CandleStickPointMarker.LowProperty, (k) => k.Low);
                value.AddMapping(CandleStickPointMarker.CandelstickWidthProperty, (k) =>
                {
                    return candelstickWidth;
                });
                value.AddMapping(CandleStickPointMarker.ChartTypeProperty, (k) =>
                {
                    return chartType.Equals("C") ? "Candlestick" : "BarChar";
                });

                prices = value;
                OnPropertyChanged("Prices");
            }
        }

        /// <summary>
        /// Same mapping as every Volume-based source below: ticks on X, Value on Y. A source placed
        /// straight into the field gets none of these mappings.
        /// </summary>
        public EnumerableDataSource<Volume> Mavg10DS
        {
            get { return mavg10DS; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                mavg10DS = value;
                OnPropertyChanged("Mavg10DS");
            }
        }

        public EnumerableDataSource<Volume> Mavg25DS
        {
            get { return mavg25DS; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                mavg25DS = value;
                OnPropertyChanged("Mavg25DS");
            }
        }

        public EnumerableDataSource<Volume> Mavg50DS
        {
            get { return mavg50DS; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                mavg50DS = value;
                OnPropertyChanged("Mavg50DS");
            }
        }

        public EnumerableDataSource<Volume> MaxBollinger
        {
            get { return maxBollinger; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                maxBollinger = value;
                OnPropertyChanged("MaxBollinger");
            }
        }

        public EnumerableDataSource<Volume> MinBollinger
        {
            get { return minBollinger; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                minBollinger = value;
                OnPropertyChanged("MinBollinger");
            }
        }

        public EnumerableDataSource<Volume> Volumes
        {
            get { return volumes; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                volumes = value;
                OnPropertyChanged("Volumes");
            }
        }

        public EnumerableDataSource<Volume> RsiData
        {
            get { return rsiData; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                rsiData = value;
                OnPropertyChanged("RsiData");
            }
        }

        public EnumerableDataSource<Volume> EmaData
        {
            get { return emaData; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                emaData = value;
                OnPropertyChanged("EmaData");
            }
        }

        public EnumerableDataSource<Volume> StochasticK
        {
            get { return stochasticK; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                stochasticK = value;
                OnPropertyChanged("StochasticK");
            }
        }

        public EnumerableDataSource<Volume> StochasticD
        {
            get { return stochasticD; }
            set
            {
                value.SetXMapping(x => x.Ticks);
                value.SetYMapping(y => y.Value);

                stochasticD = value;
                OnPropertyChanged("StochasticD");
            }
        }

        /// <summary>
        /// Raises both names so text bound to CandelstickWidthText refreshes with the width; an
        /// equal value raises nothing.
        /// </summary>
        public double CandelstickWidth
        {
            get { return candelstickWidth; }
            set
            {
                if (candelstickWidth != value)
                {
                    candelstickWidth = value;

                    OnPropertyChanged("CandelstickWidth");
                    OnPropertyChanged("CandelstickWidthText");
                }
            }
        }

        public string CandelstickWidthText
        {
            get { return candelstickWidth.ToString(); }
        }

        public double VolumeWidth
        {
            get { return volumeWidth; }
            set
            {
                if (volumeWidth != value)
                {
                    volumeWidth = value;

                    OnPropertyChanged("VolumeWidth");
                }
            }
        }

        /// <summary>
        /// Raises no change; the Prices mapping picks up the new value when next evaluated, and a
        /// run republishes Prices while the market is open.
        /// </summary>
        public string ChartType
        {
            get { return chartType; }
            set { chartType = value; }
        }

        /// <summary>
        /// The setter adds value to the zoom instead of storing it: from 5, setting -1 gives 4 and
        /// +2 gives 7. A non-positive value is ignored once the zoom is 1 or below, so steps of -1
        /// stop at 1.
        /// </summary>
        public int ChartZoom
        {
            get { return chartZoom; }
            set { if (chartZoom > 1 || value > 0) { chartZoom += value; } }
        }

        public string ChartFit
        {
            get { return chartFit; }
            set { chartFit = value; }
        }

        /// <summary>
        /// A new value no longer matches currentSeconds, so the next run clears and rebuilds every
        /// series at the new candle length.
        /// </summary>
        public string ChartInterval
        {
            get { return chartInterval; }
            set { chartInterval = value; }
        }

        /// <summary>
        /// nextCandleDate is when the current candle ends; lastCandleDate is the newest pip already
        /// processed, so each run reads only later pips. Both start at MinValue, so the first pip
        /// opens a candle.
        /// </summary>
        private DateTime nextCandleDate;
        private DateTime lastCandleDate;

        /// <summary>
        /// Runs on a thread-pool thread. While the market is OPEN it extends the series with new
        /// pips, publishes them, then awaits the UI update; exceptions are swallowed, and the timer
        /// is re-armed after the try whatever happened inside it.
        /// </summary>
        private async void RefreshChartCallback(object state)
        {
            // Disarm first so no second run starts while this one, including its awaited
            // dispatcher work, is still going.
            this.refreshChartTimer.Change(Timeout.Infinite, Timeout.Infinite);

            try
            {
                // Outside OPEN nothing is built or drawn, and the series stay as they were.
                if (market.State == BetfairAPI.TO.MarketStatus.OPEN)
                {
                    int seconds = Convert.ToInt32(chartInterval);

                    // A new interval, or a Selection change that zeroed currentSeconds, makes the
                    // earlier candles invalid, so every list is recreated and both dates return to
                    // MinValue to reprocess all pips.
                    if (currentSeconds != seconds)
                    {
                        currentSeconds = seconds;

                        candlesticks = new List<Candlestick>();
                        vol = new List<Volume>();

                        back = new List<Volume>();
                        lay = new List<Volume>();

                        mavg1Buffer = new List<double>();
                        mavg5Buffer = new List<double>();
                        mavg10Buffer = new List<double>();

                        mavg1 = new List<Volume>();
                        mavg5 = new List<Volume>();
                        mavg10 = new List<Volume>();

                        minBolBuffer = new List<double>();
                        minBol = new List<Volume>();

                        maxBolBuffer = new List<double>();
                        maxBol = new List<Volume>();

                        rsiDown = new List<double>();
                        rsiUp = new List<double>();
                        rsi = new List<Volume>();
                        rsiDownAvg = new List<double>();
                        rsiUpAvg = new List<double>();

                        ema = new List<Volume>();

                        stoK = new List<Volume>();
                        stoD = new List<Volume>();
                        stoDVals = new List<double>();

                        nextCandleDate = DateTime.MinValue;
                        lastCandleDate = DateTime.MinValue;
                    }

                    // cs and v continue the newest candle and volume bar, so pips that still fall
                    // inside it update them instead of opening new ones.
                    Candlestick cs = candlesticks.Count > 0 ? candlesticks.Last() : null;
                    // The previous candle-opening price: the newest candle opened at it, and with no
                    // candles the first one opens at the first pip's odd.
                    double lastClose = cs != null ? cs.Open : selection.Pips.Count > 0 ? Tool.GetOddIndex(selection.Pips.First().Odd) : 0;

                    Volume v = vol.Count > 0 ? vol.Last() : null;

                    // Pip.Volume is handled as a running total: each pip adds its increase over
                    // the previous pip to the current candle, so pips of 100, 130 and 180 add 30
                    // and then 50. The start value is the volume of the last pip processed (at
                    // lastCandleDate), the first pip's volume when none was, or 0 with no pips.
                    double lastVolume = selection.Pips.Count > 0 ? selection.Pips.Where((l) => l.Date <= lastCandleDate).Count() > 0 ? selection.Pips.Where((l) => l.Date <= lastCandleDate).Last().Volume : selection.Pips.First().Volume : 0;

                    #region Candlestick, RSI, Bollinger, EMA

                    // Pips are taken in list order; those at or before lastCandleDate were handled
                    // by an earlier run.
                    foreach (var p in selection.Pips.Where((l) => l.Date > lastCandleDate))
                    {
                        // A pip strictly later than nextCandleDate opens a candle: with interval
                        // 10, a pip at second 0 opens a candle ending at second 10, a pip at 10
                        // joins it, and one at 11 opens the next, ending at 21. Periods with no
                        // pips produce no candle.
                        if (p.Date > nextCandleDate)
                        {
                            // A new candle opens at the previous close so candles join up; the
                            // first one opens at its own pip's odd. Candles and indicators are
                            // ladder indexes (Tool.GetOddIndex), which the price axes label as odds.
                            double lastOdd = candlesticks.Count > 0 ? candlesticks.Last().Close : Tool.GetOddIndex(p.Odd);

                            cs = new Candlestick(p.Date, lastOdd);
                            nextCandleDate = p.Date.AddSeconds(seconds);

                            candlesticks.Add(cs);

                            // Each candle gets a volume bar that starts at 0 and has the same
                            // start ticks.
                            v = new Volume(p.Date.Ticks, 0);
                            vol.Add(v);

                            #region Moving Average

                            // The window holds one value, so mavg1 is simply each new candle's
                            // opening value.
                            mavg1Buffer.Add(lastOdd);

                            if (mavg1Buffer.Count == 1)
                            {
                                mavg1.Add(new Volume(p.Date.Ticks, mavg1Buffer.Average((k) => k)));

                                mavg1Buffer.RemoveAt(0);
                            }

                            mavg5Buffer.Add(lastOdd);

                            // Opening values 10, 11, 12, 13 and 14 give 12 at the fifth candle;
                            // the oldest is then dropped, so the next candle averages 11 through
                            // its own value.
                            if (mavg5Buffer.Count == 5)
                            {
                                mavg5.Add(new Volume(p.Date.Ticks, mavg5Buffer.Average((k) => k)));

                                mavg5Buffer.RemoveAt(0);
                            }

                            mavg10Buffer.Add(lastOdd);

                            if (mavg10Buffer.Count == 10)
                            {
                                // The EMA uses a multiplier of 2/11 (about 0.18) and starts once
                                // ten candles exist. Its first value equals the opening value
                                // because previousEma falls back to it; from 20 with an opening of
                                // 31, (31 - 20) * 2/11 + 20 = 22.
                                var multiplier = Convert.ToDouble(2) / (Convert.ToDouble(10) + 1);

                                double previousEma = ema.Count > 0 ? ema.Last().Value : lastOdd;
                                double currentEma = (lastOdd - previousEma) * multiplier + previousEma;

                                ema.Add(new OBRETIX.Core.TO.Volume(p.Date.Ticks, currentEma));

                                mavg10.Add(new Volume(p.Date.Ticks, mavg10Buffer.Average((k) => k)));

                                mavg10Buffer.RemoveAt(0);
                            }

                            #endregion

                            #region Bollinger

                            minBolBuffer.Add(lastOdd);

                            // Bands use population variance (divided by 20) and sit two deviations
                            // from the 20-candle mean; twenty equal values give zero spread and
                            // put both bands at that value.
                            if (minBolBuffer.Count == 20)
                            {
                                var sma = minBolBuffer.Average((k) => k);
                                var r = minBolBuffer.Sum((k) => Math.Pow(sma - k, 2));

                                var sd = Math.Sqrt(r / 20);

                                minBol.Add(new Volume(p.Date.Ticks, sma - 2 * sd));

                                minBolBuffer.RemoveAt(0);
                            }

                            maxBolBuffer.Add(lastOdd);

                            if (maxBolBuffer.Count == 20)
                            {
                                var sma = maxBolBuffer.Average((k) => k);
                                var r = maxBolBuffer.Sum((k) => Math.Pow(sma - k, 2));

                                var sd = Math.Sqrt(r / 20);

                                maxBol.Add(new Volume(p.Date.Ticks, sma + 2 * sd));

                                maxBolBuffer.RemoveAt(0);
                            }

                            #endregion

                            #region RSI

                            // lastClose is seeded from the newest existing candle's Open; moving
                            // it to lastOdd here makes the next candle compare against this one.
                            rsiUp.Add(lastOdd > lastClose ? lastOdd - lastClose : 0);
                            rsiDown.Add(lastOdd < lastClose ? lastClose - lastOdd : 0);
                            lastClose = lastOdd;

                            // The first RSI, at 14 differences, uses plain averages; later ones
                            // use Wilder smoothing, (previous average * 13 + newest) / 14. With u
                            // = 2 and d = 1, RS = 2 and RSI = 100 - 100/3 ≈ 66.7; with no losses
                            // RS is taken as 1, giving 50.
                            if (rsiUp.Count == 14 && rsiDown.Count == 14)
                            {
                                double u = 0;
                                double d = 0;

                                if (rsiUpAvg.Count == 0)
                                {
                                    u = rsiUp.Average((k) => k);
                                    d = rsiDown.Average((k) => k);
                                }
                                else
                                {
                                    u = (rsiUpAvg.Last() * 13 + rsiUp.Last()) / 14;
                                    d = (rsiDownAvg.Last() * 13 + rsiDown.Last()) / 14;
                                }

                                rsiUpAvg.Add(u);
                                rsiDownAvg.Add(d);

                                var rs = d > 0 ? u / d : 1;
                                var r = 100 - 100 / (rs + 1);

                                rsi.Add(new Volume(p.Date.Ticks, r));

                                rsiUp.RemoveAt(0);
                                rsiDown.RemoveAt(0);
                            }

                            #endregion


                            #region Stochastic Fast

                            // A count above 13 means the candle just added is the 14th or later.
                            if (candlesticks.Count > 13)
                            {
                                // %K places the previous close within the high-low range of the
                                // latest 14 candles: a high of 3.0, a low of 2.0 and a close of
                                // 2.25 give 25. A range with no width puts it at 50.
                                var h = candlesticks.OrderByDescending((l) => l.Date).Take(14).Max((l) => l.High);
                                var low = candlesticks.OrderByDescending((l) => l.Date).Take(14).Min((l) => l.Low);

                                var k = h > low ? ((lastOdd - low) / (h - low)) * 100 : 50;

                                stoK.Add(new Volume(p.Date.Ticks, k));
                            }

                            // %D averages the last three %K values and first appears with the
                            // third %K.
                            if (stoK.Count > 0)
                            {
                                stoDVals.Add(stoK.Last().Value);

                                if(stoDVals.Count == 3) 
                                {
                                    var d = stoDVals.Average();
                                    stoD.Add(new Volume(p.Date.Ticks, d));

                                    stoDVals.RemoveAt(0);
                                }
                            }

                            #endregion
                        }

                        // Every pip, including the one that opened the candle, sets the current
                        // candle's close to its ladder index.
                        cs.CloseOdd = Tool.GetOddIndex(p.Odd);
                        // Advancing per pip lets the next run start after the newest pip and find
                        // its lastVolume at that pip.
                        lastCandleDate = p.Date;

                        // Adds this pip's increase in the running total to the current bar; a drop
                        // in the total subtracts from it.
                        v.Value += (p.Volume - lastVolume);
                        lastVolume = p.Volume;
                    }

                    // Publishing through the setters attaches the axis mappings and raises
                    // PropertyChanged; each run builds new sources from the current lists.
                    Prices = new EnumerableDataSource<Candlestick>(candlesticks);

                    // Mavg10DS always receives the one-candle average regardless of switches;
                    // Mavg25DS and Mavg50DS receive the 5- and 10-candle ones.
                    Mavg10DS = new EnumerableDataSource<Volume>(mavg1);

                    // A switch turned off stops republishing that series, and the last source
                    // assigned stays bound.
                    if (hasVolume)
                    {
                        Volumes = new EnumerableDataSource<Volume>(vol);
                    }

                    if (movingAverage)
                    {
                        Mavg25DS = new EnumerableDataSource<Volume>(mavg5);
                        Mavg50DS = new EnumerableDataSource<Volume>(mavg10);

                    }

                    if (bollingerBands)
                    {
                        MinBollinger = new EnumerableDataSource<Volume>(minBol);
                        MaxBollinger = new EnumerableDataSource<Volume>(maxBol);

                    }

                    if (hasRSI)
                    {
                        RsiData = new EnumerableDataSource<Volume>(rsi);
                    }

                    if (hasEMA)
                    {
                        EmaData = new EnumerableDataSource<Volume>(ema);
                    }

                    // HasMACD gates the stochastic %K and %D series.
                    if (hasMACD)
                    {
                        StochasticK = new EnumerableDataSource<Volume>(stoK);
                        StochasticD = new EnumerableDataSource<Volume>(stoD);
                    }
                    #endregion

                    if (candlesticks.Count > 0)
                    {
                        // Allows one candle slot per 20 pixels of plotter width beyond 50 pixels,
                        // so a plotter 650 pixels wide shows 30 candles.
                        var candlesBefore = Convert.ToInt32((chartWindow.candlestickPlotter.ActualWidth - 50) / 20);

                        if (candlesBefore > 0)
                        {
                            // Visible X runs from candlesBefore intervals before the newest candle
                            // to one interval after it: 30 candles of 10 s span 310 s.
                            var xBase = candlesticks.Max((l) => l.Date);

                            var xMax = xBase.AddSeconds(seconds).Ticks;
                            var xMin = xBase.AddSeconds(-candlesBefore * seconds).Ticks;

                            // Y pads the lowest low and highest high over all candles by chartZoom
                            // and clamps the range to 0..350, so a low of 100, a high of 120 and a
                            // zoom of 5 give 95..125.
                            var minBase = candlesticks.Min((l) => l.Low);
                            var yMin = minBase - chartZoom;
                            yMin = yMin < 0 ? 0 : yMin;

                            var maxBase = candlesticks.Max((l) => l.High);
                            var yMax = maxBase + chartZoom;
                            yMax = yMax > 350 ? 350 : yMax;

                            // The volume axis leaves 10% headroom over the largest bar, the
                            // indicator axis pads the price range by 1, and RSI is fixed at
                            // 0..100.
                            var maxVol = vol.Max((l) => l.Value);
                            var yVolMax = maxVol * 1.1;

                            var yMin2 = minBase - 1;
                            var yMax2 = maxBase + 1;

                            var yRsiMin = 0;
                            var yRsiMax = 100;


                            // Runs on the dispatcher because it changes viewports and plotter
                            // children; its own empty catch drops any failure there.
                            Action action = () =>
                            {
                                try
                                {
                                    if (chartFit.Equals("A"))
                                    {
                                        chartWindow.candlestickPlotter.Viewport.Visible = new DataRect(xMin, yMin, xMax - xMin, yMax - yMin);

                                        chartWindow.indicatorPlotter.Viewport.Visible = new DataRect(xMin, yMin2, xMax - xMin, yMax2 - yMin2);

                                        chartWindow.rsiPlotter.Viewport.Visible = new DataRect(xMin, yRsiMin, xMax - xMin, yRsiMax);

                                        chartWindow.volumesPlotter.Viewport.Visible = new DataRect(xMin, 0, xMax - xMin, yVolMax);
                                    }

                                    // Price and bet lines are synced only when the selection has
                                    // pips.
                                    if (selection.Pips.Count > 0)
                                    {
                                        // Stale lines are collected and removed after the loop,
                                        // because Children is being enumerated while they are
                                        // found.
                                        List<HorizontalLine> deleteBets = new List<HorizontalLine>();

                                        foreach (var obj in chartWindow.candlestickPlotter.Children)
                                        {
                                            if (obj is HorizontalLine)
                                            {
                                                var line = (HorizontalLine)obj;

                                                // The line named ltpLine follows the last pip's odd;
                                                // any other horizontal line whose name is not "b_"
                                                // plus an unmatched bet's Id is dropped.
                                                if (line.Name == "ltpLine")
                                                {
                                                    line.Value = Tool.GetOddIndex(selection.Pips.Last().Odd);
                                                }
                                                else if (market.UnmatchedBets.Count((l) => "b_" + l.Id == line.Name) == 0)
                                                {
                                                    deleteBets.Add(line);
                                                }
                                            }
                                        }

                                        foreach (var d in deleteBets)
                                        {
                                            chartWindow.candlestickPlotter.Children.Remove(d);
                                        }

                                        // Adds a line at the bet's ladder index for each unmatched
                                        // bet that lacks one; an existing line keeps the value it
                                        // was created with.
                                        foreach (var bet in market.UnmatchedBets)
                                        {
                                            HorizontalLine hl = (HorizontalLine)chartWindow.candlestickPlotter.Children.FirstOrDefault((l) => l is HorizontalLine && ((HorizontalLine)l).Name == "b_" + bet.Id);

                                            if (hl == null)
                                            {
                                                hl = new HorizontalLine(Tool.GetOddIndex(bet.Odd));
                                                hl.Name = "b_" + bet.Id;
                                                hl.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#14499E");
                                                hl.StrokeThickness = 1;

                                                chartWindow.candlestickPlotter.Children.Add(hl);
                                            }
                                        }


                                    }
                                }
                                catch { }
                            };

                            // Awaiting the dispatcher operation holds back the re-arm below until
                            // the UI work has finished.
                            await currentDispatcher.BeginInvoke(action);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // The next run starts one second after this one ends, so runs are spaced by their own
            // duration plus one second.
            this.refreshChartTimer.Change(1000, Timeout.Infinite);
        }


        /// <summary>
        /// Stops the refreshes when the window closes; a run in flight then re-arms nothing.
        /// </summary>
        public void Closing()
        {
            this.refreshChartTimer.Dispose();
        }

        /// <summary>
        /// Switches read by each run to choose which series to republish; setting them raises no
        /// change, so they take effect on the next run.
        /// </summary>
        private bool hasVolume;
        private bool movingAverage;
        private bool bollingerBands;
        private bool hasRSI;
        private bool hasMACD;
        private bool hasEMA;

        public bool HasVolume
        {
            get { return hasVolume; }
            set { hasVolume = value; }
        }

        public bool MovingAverage
        {
            get { return movingAverage; }
            set { movingAverage = value; }
        }

        public bool BollingerBands
        {
            get { return bollingerBands; }
            set { bollingerBands = value; }
        }

        /// <summary>
        /// Controls republishing of the RSI series.
        /// </summary>
        public bool HasRIS
        {
            get { return hasRSI; }
            set { hasRSI = value; }
        }

        public bool HasMACD
        {
            get { return hasMACD; }
            set { hasMACD = value; }
        }

        public bool HasEMA
        {
            get { return hasEMA; }
            set { hasEMA = value; }
        }
    }
}
