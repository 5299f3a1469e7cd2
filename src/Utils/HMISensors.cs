/*
 * Reads device sensors through Android's SensorManager. Load registers the one shared instance as
 * listener for a type's default sensor, each OnSensorChanged stores that event's values as a new
 * list, and the indexer returns the latest list under the same lock.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Hardware;

namespace HMI.Utils
{
    /// <summary>
    /// Keeps the last values each loaded sensor reported; a sensor not loaded reads as no values.
    /// </summary>
    public class HMISensors : Java.Lang.Object, ISensorEventListener
    {
        /// <summary>
        /// Created on first access without a lock.
        /// </summary>
        private static HMISensors instance;
        private readonly SensorManager manager;
        private readonly Dictionary<SensorType, List<double>> values = new Dictionary<SensorType, List<double>>();
        private readonly Dictionary<SensorType, Sensor> sensors = new Dictionary<SensorType, Sensor>();

        public static HMISensors Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new HMISensors();
                }
                return instance;
            }
        }

        private HMISensors()
        {
            // Global.Context must be set before the first access to Instance.
            manager = Global.Context.GetSystemService(Context.SensorService) as SensorManager;
        }

        public void Load(SensorType type)
        {
            // Loading a type twice does nothing; a type with no default sensor is not stored, so a
            // later Load tries again.
            if (!sensors.ContainsKey(type))
            {
                Sensor sensor = manager.GetDefaultSensor(type);
                if (sensor != null)
                {
                    sensors[type] = sensor;
                    manager.RegisterListener(this, sensor, SensorDelay.Normal);
                }
            }
        }

        public List<double> this[SensorType type]
        {
            get
            {
                lock (values)
                {
                    List<double> list;
                    return values.TryGetValue(type, out list) ? list : new List<double>();
                }
            }
        }

        public double GetMaximumRange(SensorType type)
        {
            Sensor sensor;
            // 0 for a type that was never loaded.
            return sensors.TryGetValue(type, out sensor) ? sensor.MaximumRange : 0;
        }

        public void OnSensorChanged(SensorEvent e)
        {
            lock (values)
            {
                // Each event builds a fresh list, so a list handed out earlier keeps its old
                // values.
                values[e.Sensor.Type] = new List<double>();
                foreach (float v in e.Values)
                {
                    values[e.Sensor.Type].Add(v);
                }
            }
        }

        public void OnAccuracyChanged(Sensor sensor, int accuracy)
        {
        }
    }
}
