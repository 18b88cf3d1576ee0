<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the configuration report into one HTML page: a heading and a table for each section. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:key name="frame" match="/report/frames/frame" use="@id"/>

  <xsl:template match="/report">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8"/>
        <title>FlexRay configuration report</title>
        <style>
          body { font-family: sans-serif; font-size: 10pt; }
          table { border-collapse: collapse; margin-bottom: 1em; }
          th, td { border: 1px solid #999; padding: 2px 6px; text-align: left; vertical-align: top; }
          th { background: #ddd; }
        </style>
      </head>
      <body>
        <h1>FlexRay configuration report</h1>
        <table>
          <tr><th>Time</th><td><xsl:value-of select="@time"/></td></tr>
          <tr><th>User</th><td><xsl:value-of select="@user"/></td></tr>
          <tr><th>Machine</th><td><xsl:value-of select="@machine"/></td></tr>
          <tr><th>Notes</th><td><xsl:value-of select="@notes"/></td></tr>
        </table>
        <xsl:apply-templates select="project"/>
        <xsl:apply-templates select="controllers"/>
        <xsl:apply-templates select="frames"/>
        <xsl:apply-templates select="ecus"/>
        <xsl:apply-templates select="messages"/>
        <xsl:apply-templates select="crc-algorithms"/>
        <xsl:apply-templates select="code-generation-options"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="project">
    <h2>Project</h2>
    <table>
      <xsl:for-each select="*[not(self::safety-margin)]">
        <tr><th><xsl:value-of select="name()"/></th><td><xsl:value-of select="."/></td></tr>
      </xsl:for-each>
      <xsl:for-each select="safety-margin/@*">
        <tr><th>safety-margin <xsl:value-of select="name()"/></th><td><xsl:value-of select="."/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="controllers">
    <h2>Controllers</h2>
    <table>
      <tr><th>Name</th><th>Type</th><th>Buffer count</th><th>Membership</th></tr>
      <xsl:for-each select="controller">
        <tr>
          <td><xsl:value-of select="name"/></td>
          <td><xsl:value-of select="type"/></td>
          <td><xsl:value-of select="buffer-count"/></td>
          <td><xsl:value-of select="membership"/></td>
        </tr>
      </xsl:for-each>
    </table>
    <xsl:if test="/report/view-options/view = 'viewControllerBuffers'">
      <xsl:for-each select="controller">
        <h3>Used buffers of <xsl:value-of select="name"/></h3>
        <table>
          <tr><th>Number</th><th>Direction</th><th>Channel</th><th>Frames</th></tr>
          <xsl:for-each select="used-buffers/buffer">
            <tr>
              <td><xsl:value-of select="number"/></td>
              <td><xsl:value-of select="direction"/></td>
              <td><xsl:value-of select="channelId"/></td>
              <td><xsl:apply-templates select="frames/frame-ref"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </xsl:for-each>
    </xsl:if>
  </xsl:template>

  <!-- A frame that the report lists is shown by its name, any other by its id. -->
  <xsl:template match="frame-ref">
    <xsl:if test="position() &gt; 1">, </xsl:if>
    <xsl:choose>
      <xsl:when test="key('frame', @ref)"><xsl:value-of select="key('frame', @ref)/name"/></xsl:when>
      <xsl:otherwise><xsl:value-of select="@ref"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match="frames">
    <h2>Frames</h2>
    <table>
      <tr>
        <th>id</th>
        <xsl:for-each select="frame[1]/*[not(contains(name(), 'crc'))]"><th><xsl:value-of select="name()"/></th></xsl:for-each>
        <th>rx-crc-algorithm-index</th>
        <th>tx-crc-algorithm-index</th>
      </tr>
      <xsl:for-each select="frame">
        <tr>
          <td><xsl:value-of select="@id"/></td>
          <xsl:for-each select="*[not(contains(name(), 'crc'))]"><td><xsl:value-of select="."/></td></xsl:for-each>
          <td><xsl:value-of select="rx-crc-algorithm-index"/></td>
          <td><xsl:value-of select="tx-crc-algorithm-index"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="ecus">
    <h2>ECUs</h2>
    <table>
      <tr><th>Name</th><th>XCP master</th><th>Outputs membership</th><th>Output frames</th><th>Inputs membership</th><th>Input frames</th></tr>
      <xsl:for-each select="ecu">
        <tr>
          <td><xsl:value-of select="name"/></td>
          <td><xsl:if test="@isXCPMaster = 'true'">XCP master</xsl:if></td>
          <td><xsl:value-of select="outputs/@membership"/></td>
          <td><xsl:apply-templates select="outputs/frames/frame-ref"/></td>
          <td><xsl:value-of select="inputs/@membership"/></td>
          <td><xsl:apply-templates select="inputs/frames/frame-ref"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="messages">
    <h2>Messages</h2>
    <table>
      <tr><th>Time</th><th>Priority</th><th>Source</th><th>Text</th></tr>
      <xsl:for-each select="message">
        <tr>
          <td><xsl:value-of select="time"/></td>
          <td><xsl:value-of select="priority"/></td>
          <td><xsl:value-of select="source-component"/></td>
          <td><xsl:value-of select="text"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="crc-algorithms">
    <h2>CRC algorithms</h2>
    <p>Header: <xsl:value-of select="crc-header-path"/></p>
    <table>
      <tr><th>Index</th><th>Name</th></tr>
      <xsl:for-each select="crc-algorithm">
        <tr><td><xsl:value-of select="index"/></td><td><xsl:value-of select="name"/></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="code-generation-options">
    <h2>Code generation options</h2>
    <table>
      <tr><th>Settings</th><th>Name</th><th>Value</th></tr>
      <xsl:for-each select="*[@name]">
        <tr>
          <td><xsl:value-of select="name()"/></td>
          <td><xsl:value-of select="@name"/></td>
          <td><xsl:value-of select="@value"/></td>
        </tr>
      </xsl:for-each>
    </table>
    <xsl:if test="created-file">
      <h3>Created files</h3>
      <ul>
        <xsl:for-each select="created-file"><li><xsl:value-of select="."/></li></xsl:for-each>
      </ul>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
