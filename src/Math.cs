/*
 * Adds no members of its own and behaves exactly as Js.
 */
using System;
using NCalc;

namespace WelveLio
{
    public class Math : Js
    {
        public Math()
        {

        }
    }
}
