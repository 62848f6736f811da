/*
 * Declares an attribute type with no members and no AttributeUsage restriction.
 */
using System;
using UnityEngine;

public class LocalisationAttribute : Attribute
{ }
