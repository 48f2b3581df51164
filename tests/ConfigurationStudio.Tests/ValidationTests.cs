/*
 * Checks cross-setting validation rules from the catalog by calling each rule directly with the
 * setting values it compares. Group gathers one item's values by group key and validation id; a
 * rule returns null when the values pass, or a message when they conflict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigurationStudio.Model;
using Xunit;
using static ConfigurationStudio.Tests.ProjectFileTests;

namespace ConfigurationStudio.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// The values of the item's settings that belong to the group key under the validation id,
        /// as the item's Validate gathers them.
        /// </summary>
        private static List<object> Group(ProjectTreeItemModel item, uint validationId, uint key)
        {
            return item.Settings.Where(s => s.ValidationMembershipIds.Contains(Tuple.Create(key, validationId))).Select(s => s.CurrentValue).ToList();
        }

        [Fact]
        public void ServerObjectNeedsReadOrWriteAndDistinctInstances()
        {
            ProtocolModel protocol = (ProtocolModel)DeviceCatalog.CreateProject().Children.First(d => d.Id == 1025u).ImplicitChildren[1].Children[0];
            ServiceObjectModel first = Copy(protocol.Children.OfType<ServiceObjectModel>().Single()), second = Copy(first);
            // Single requires the service object to carry exactly one rule: its key is the
            // validation id, and groups 1 and 2 under that id are its two arguments.
            KeyValuePair<uint, Func<List<object>, List<object>, string>> readWrite = first.ValidationFunctions.Single();

            Set(first, "Enable Server Write", false);
            // With only write disabled, the rule still passes.
            Assert.Null(readWrite.Value(Group(first, readWrite.Key, 1), Group(first, readWrite.Key, 2)));
            Set(first, "Enable Server Read", false);
            Assert.Equal("Both read and write functions cannot be disabled.", readWrite.Value(Group(first, readWrite.Key, 1), Group(first, readWrite.Key, 2)));

            // This protocol rule takes group 1 of each of two objects, so it compares sibling
            // objects rather than settings within one object.
            KeyValuePair<uint, Func<List<object>, List<object>, string>> instances = protocol.ValidationFunctions.Single();
            Set(first, "Number of Instances", 5L);
            Set(second, "Start Instance", 5L);
            // With the first object's instance count at 5, a second start of 5 passes; a start of
            // 4 is reported below.
            Assert.Null(instances.Value(Group(first, instances.Key, 1), Group(second, instances.Key, 1)));
            Set(second, "Start Instance", 4L);
            Assert.Equal("Overlapping values detected.", instances.Value(Group(first, instances.Key, 1), Group(second, instances.Key, 1)));
        }
    }
}
