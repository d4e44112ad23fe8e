/*
 * Holds one scheduled event: an id, start and end times, an integer repetition value and an on/off
 * flag.
 */
using System;

namespace AppEvrimex.Model
{
    public class EventoCadastrado
    {
        public string Id_evento { get; set; }
        public TimeSpan H1_inicio { get; set; }
        public TimeSpan H1_fim { get; set; }
        public int Repeticao { get; set; }
        public bool switch_ { get; set; }
    }
}
