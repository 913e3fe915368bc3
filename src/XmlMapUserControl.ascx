<%@ Control Language="C#" AutoEventWireup="true" Inherits="XmlMap.XmlMap.XmlMapUserControl" %>
