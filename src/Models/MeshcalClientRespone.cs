/*
 * A meshcal id with a list of addresses, under the same property names the hub notification's JSON
 * uses.
 */
using System;
using System.Collections.Generic;

namespace TalneLin.Models
{
    public class MeshcalClientRespone
    {
        public Guid MeshcalId { get; set; }
        public List<string> ListEmail { get; set; }
    }
}
