/*
 * A forecast record whose Fahrenheit value is derived from Celsius.
 */
using System;

namespace TalneLin.APIs
{
    public class WeatherForecast
    {
        public DateTime Date { get; set; }

        public int TemperatureC { get; set; }

        /// <summary>
        /// The cast truncates, so 100 C gives 179.98, then 179, then 211.
        /// </summary>
        public int TemperatureF => 32 + (int)(TemperatureC / 0.5556);

        public string Summary { get; set; }
    }
}
