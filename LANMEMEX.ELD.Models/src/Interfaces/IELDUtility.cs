/*
 * Writes and reads configuration values and free text by string key. Values go in as string,
 * decimal or DateTime and come out as int, decimal, DateTime or string, while text has its own
 * UpsertText and GetText pair.
 */
using System;

//************************************************************************************
// This  interface defines the methods needed to access the System Configuration
// store.
//************************************************************************************
namespace LANMEMEX.ELD.Models.Interfaces
{
    public interface IELDUtility
    {

        void UpsertConfigValue(string key, string value);

        void UpsertConfigValue(string key, decimal value);

        void UpsertConfigValue(string key, DateTime value);

        int GetConfigValueInt(string key);

        decimal GetConfigValueDecimal(string key);

        DateTime GetConfigValueDate(string key);

        string GetConfigValueString(string key);

        void UpsertText(string key, string text);

        string GetText(string key);

    }
}
