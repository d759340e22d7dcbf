<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- En-tête des documents : compétition, lieu, date et épreuve -->
  <xsl:param name="type"/>
  <xsl:param name="niveau" select="0"/>
  <xsl:template match="/export">
    <div>
      <h2><xsl:value-of select="competition/titre"/></h2>
      <p><xsl:value-of select="competition/lieu"/> - <xsl:value-of select="competition/@date"/></p>
      <xsl:if test="epreuve"><h3><xsl:value-of select="epreuve/@nom"/></h3></xsl:if>
      <xsl:if test="@tapis"><h3>Tapis <xsl:value-of select="@tapis"/></h3></xsl:if>
    </div>
  </xsl:template>
</xsl:stylesheet>
